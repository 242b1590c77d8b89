/*
 * One licensed module's name, enabled flag and instance count, all signed.
 */
namespace LicenseLibrary
{
    public class Module
    {
        public string Name { get; set; }

        public bool Enabled { get; set; }

        public int Instances { get; set; }
    }
}
