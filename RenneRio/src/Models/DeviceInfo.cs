/*
 * Carries device and app details: a numeric Id, then string device identifier, model, platform, OS
 * version, app version and build, name, manufacturer and FamilyCode.
 */
namespace RenneRio.Models
{
    public class DeviceInfo
    {
        public long Id { get; set; }
        public string DeviceId { get; set; }
        public string DeviceModel { get; set; }
        public string DevicePlatform { get; set; }
        public string DeviceVersion { get; set; }
        public string AppVersion { get; set; }
        public string AppBuild { get; set; }
        public string DeviceName { get; set; }
        public string DeviceManufacturer { get; set; }
        public string FamilyCode { get; set; }
    }
}
