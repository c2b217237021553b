/*
 * Identifies an attached device by serial number and model, with value equality so two instances
 * describing the same device compare equal and land in the same hash bucket.
 */
namespace JalbeNix.Vision.Data
{
    public class AttachedDeviceInfo
    {
        public AttachedDeviceInfo(string serial, string model)
        {
            SerialNumber = serial;
            Model = model;
        }

        public string SerialNumber { get; private set; }
        public string Model { get; private set; }

        public override bool Equals(object obj)
        {
            var some = obj as AttachedDeviceInfo;
            if (null == some)
            {
                return false;
            }

            // string.Equals is ordinal and accepts nulls, so two entries with null models still
            // match.
            return string.Equals(SerialNumber, some.SerialNumber) && string.Equals(Model, some.Model);
        }

        public override int GetHashCode()
        {
            return SerialNumber.GetHashCode();
        }
    }
}
