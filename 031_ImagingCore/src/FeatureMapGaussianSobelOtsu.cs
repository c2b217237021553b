/*
 * Turns an image into a binary feature map through a fixed chain of native steps: gray conversion,
 * Gaussian blur, Sobel edges, Otsu threshold, two binary morphology passes and an optional
 * extension pass. The constructor creates the four native processing objects once and keeps them
 * in the pointer fields. Process reuses them on every call, and Cleanup, reached through
 * Dispose(true), destroys and frees them. Process has no buffers of its own: it alternates between
 * the two feature map buffers the caller supplies. It then either copies the map into the DWord
 * buffer or adds it to another image.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ImagingCore.Contracts;
using ImagingCoreUnmanaged;

namespace ImagingCore
{
    public class FeatureMapGaussianSobelOtsu : IFeatureMapGaussianSobelOtsu, IDisposable
    {
        public int mMaxWidth;
        public int mMaxHeight;
        public float mThresholdBias;

        public byte mForeground;
        public byte mBackground;

        public unsafe byte* mHelpherImg0;
        public unsafe byte* mHelpherImg1;

        public Size mEdgeDilationKernel;
        public Size mEdgeExtensionRadius;

        /// <summary>
        /// Native processing objects created in the constructor and released by Cleanup; Cleanup
        /// skips a null entry.
        /// </summary>
        public unsafe BlurGaussianUnmanaged* mBlur;
        public unsafe EdgeSobelUnmanaged* mEdge;
        public unsafe ThresholdOtsuUnmanaged* mThresholdOtsu;
        public unsafe BinaryMorphologyUnmanaged* mBinaryMorphology;

        /// <summary>
        /// Stores the settings, then for each native object allocates a raw block with
        /// NativeMethods.New, runs its native constructor on it and keeps the returned pointer. The
        /// foreground, background, bias and kernel sizes stored here are read on every Process
        /// call.
        /// </summary>
        public unsafe FeatureMapGaussianSobelOtsu(int maxWidth, int maxHeight, float thresholdBias, byte foreground, byte background,
            Size edgeDilationKernel, Size edgeExtensionRadius)
        {
            mMaxWidth = maxWidth;
            mMaxHeight = maxHeight;

            mThresholdBias = thresholdBias;

            mForeground = foreground;
            mBackground = background;

            mEdgeDilationKernel = edgeDilationKernel;
            mEdgeExtensionRadius = edgeExtensionRadius;

            // If the native constructor throws, blurConstructed stays false and the finally block
            // frees the raw block before the exception moves on. A null block leaves mBlur null,
            // which Cleanup skips. The three blocks below follow the same pattern.
            BlurGaussianUnmanaged* blur = (BlurGaussianUnmanaged*)NativeMethods.New(1ul);
            bool blurConstructed = false;
            try
            {
                mBlur = blur != null ? NativeMethods.BlurGaussianUnmanagedCtor(blur) : default;
                blurConstructed = true;
            }
            finally
            {
                if (!blurConstructed)
                {
                    NativeMethods.Delete(blur);
                }
            }

            EdgeSobelUnmanaged* edge = (EdgeSobelUnmanaged*)NativeMethods.New(1ul);
            bool edgeConstructed = false;
            try
            {
                mEdge = edge != null ? NativeMethods.EdgeSobelUnmanagedCtor(edge) : default;
                edgeConstructed = true;
            }
            finally
            {
                if (!edgeConstructed)
                {
                    NativeMethods.Delete(edge);
                }
            }

            ThresholdOtsuUnmanaged* thresholdOtsu = (ThresholdOtsuUnmanaged*)NativeMethods.New(1ul);
            bool thresholdOtsuConstructed = false;
            try
            {
                mThresholdOtsu = thresholdOtsu != null ? NativeMethods.ThresholdOtsuUnmanagedCtor(thresholdOtsu) : default;
                thresholdOtsuConstructed = true;
            }
            finally
            {
                if (!thresholdOtsuConstructed)
                {
                    NativeMethods.Delete(thresholdOtsu);
                }
            }

            BinaryMorphologyUnmanaged* binaryMorphology = (BinaryMorphologyUnmanaged*)NativeMethods.New(1ul);
            bool binaryMorphologyConstructed = false;
            try
            {
                mBinaryMorphology = binaryMorphology != null ? NativeMethods.BinaryMorphologyUnmanagedCtor(binaryMorphology) : default;
                binaryMorphologyConstructed = true;
            }
            finally
            {
                if (!binaryMorphologyConstructed)
                {
                    NativeMethods.Delete(binaryMorphology);
                }
            }
            // Keeps the instance reachable until the native constructors have returned.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Runs each native destructor before Delete frees the block, then nulls the field, so a
        /// second call finds nothing left to release.
        /// </summary>
        private unsafe void Cleanup()
        {
            if (mBlur != null)
            {
                NativeMethods.BlurGaussianUnmanagedDtor(mBlur);
                NativeMethods.Delete(mBlur);
                mBlur = null;
            }

            if (mEdge != null)
            {
                NativeMethods.EdgeSobelUnmanagedDtor(mEdge);
                NativeMethods.Delete(mEdge);
                mEdge = null;
            }

            if (mThresholdOtsu != null)
            {
                NativeMethods.ThresholdOtsuUnmanagedDtor(mThresholdOtsu);
                NativeMethods.Delete(mThresholdOtsu);
                mThresholdOtsu = null;
            }

            if (mBinaryMorphology != null)
            {
                NativeMethods.BinaryMorphologyUnmanagedDtor(mBinaryMorphology);
                NativeMethods.Delete(mBinaryMorphology);
                mBinaryMorphology = null;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Every native step addresses the intermediate images with sourceImageStride and the same
        /// imageSize and roi, so both feature map buffers must hold an image with that stride and
        /// height. offset, topLine and rowMask reach only the gray conversion.
        /// </summary>
        public virtual unsafe void Process(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi,
            Point offset,
            long topLine, long rowMask,
            void* featureMapBytePointer,
            void* featureMapDWordPointer,
            void* addToImagePointer)
        {
            void* pImage0, pImage1;
            // Picks the buffer order so that the last fill pass lands where the rest expects it.
            // Without extension, pImage1 is the byte buffer. With extension, pImage1 is the DWord
            // buffer, which the extension pass then reads and writes into the byte buffer.
            if (mEdgeExtensionRadius.Width <= 0 && mEdgeExtensionRadius.Height <= 0)
            {
                pImage0 = featureMapDWordPointer;
            }
            else
            {
                pImage0 = featureMapBytePointer;
            }
            // Each step below reads the buffer the previous step wrote: gray goes to pImage0, blur
            // to pImage1, Sobel to pImage0, threshold to pImage1, dilation to pImage0 and the fill
            // pass back to pImage1. Threshold and dilation pass background before foreground; the
            // fill pass swaps the two.
            if (mEdgeExtensionRadius.Width <= 0 && mEdgeExtensionRadius.Height <= 0)
            {
                pImage1 = featureMapBytePointer;
            }
            else
            {
                pImage1 = featureMapDWordPointer;
            }

            // Convert input to 8-bit gray
            NativeMethods.ConvertToGray8(sourceImagePointer, sourceImageStride, imageSize.Width, imageSize.Height, offset.X, offset.Y, topLine, rowMask, (byte*)pImage0);

            // Apply Gaussian 
            NativeMethods.BlurGaussianUnmanagedProcess(mBlur, pImage0, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, pImage1);

            // Apply Sobel 
            NativeMethods.EdgeSobelUnmanagedProcess(mEdge, pImage1, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, pImage0);

            // Apply automatic threshold
            NativeMethods.ThresholdOtsuUnmanagedProcess(mThresholdOtsu, pImage0, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, mBackground, mForeground, mThresholdBias, pImage1);

            // Dilate the edge structure so all the blobs on edge gather together
            NativeMethods.BinaryMorphologyUnmanagedProcess(mBinaryMorphology, pImage1, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, pImage0, mEdgeDilationKernel.Width, mEdgeDilationKernel.Height, mBackground, mForeground);

            // Fill the edge structure so all the blobs on edge gather together
            NativeMethods.BinaryMorphologyUnmanagedProcess(mBinaryMorphology, pImage0, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, pImage1, mEdgeDilationKernel.Width, mEdgeDilationKernel.Height, mForeground, mBackground);

            // Extend the feature outside edge if needed
            if (mEdgeExtensionRadius.Width > 0 || mEdgeExtensionRadius.Height > 0)
            {
                // The kernel is the radius doubled plus one, so radius (3, 2) gives a 7 x 5
                // kernel. The pass reads the DWord buffer, where the fill pass left its result,
                // and writes the byte buffer.
                NativeMethods.BinaryMorphologyUnmanagedProcess(mBinaryMorphology, featureMapDWordPointer, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, featureMapBytePointer,
                mEdgeExtensionRadius.Width * 2 + 1, mEdgeExtensionRadius.Height * 2 + 1, mBackground, mForeground);
            }

            // Copy the feature map to the output or add it to the image supplied in the argument

            if (addToImagePointer == null)
            {
                // In both branches the finished map is in featureMapBytePointer at this point.
                // Without addToImagePointer it is copied into the DWord buffer, overwriting the
                // intermediate data there.
                NativeMethods.CopyFeatureMap(featureMapBytePointer, sourceImageStride, imageSize.Width, imageSize.Height, featureMapDWordPointer);
            }
            else
            {
                // Otherwise the native AddFeatureMap combines the map with the image at
                // addToImagePointer, and the DWord buffer keeps its intermediate content.
                NativeMethods.AddFeatureMap(featureMapBytePointer, addToImagePointer, sourceImageStride, imageSize.Width, imageSize.Height);
            }
            // Keeps the instance reachable until the last native call has returned.
            GC.KeepAlive(this);
        }

        public virtual void Process(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, Point offset, long topLine, long rowMask, nint featureMapBytePointer, nint featureMapDWordPointer, nint addToImagePointer)
        {
        }
        /// <summary>
        /// Only a call with disposing true releases the native objects, through Cleanup.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Cleanup();
            }
        }
        /// <summary>
        /// Releases the native objects and tells the runtime not to run a finalizer for this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
