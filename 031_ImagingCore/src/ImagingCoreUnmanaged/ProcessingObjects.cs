namespace ImagingCoreUnmanaged
{
    // The processing objects that FeatureMapGaussianSobelOtsu creates through NativeMethods.New and
    // the ...Ctor functions. The kernels keep no state between calls, so the objects carry no data
    // (one byte each, as New(1) allocates).

    public struct BlurGaussianUnmanaged
    {
    }

    public struct EdgeSobelUnmanaged
    {
    }

    public struct ThresholdOtsuUnmanaged
    {
    }

    public struct BinaryMorphologyUnmanaged
    {
    }
}
