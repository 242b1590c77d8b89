/*
 * A plain pair of strings; ScannerInstance holds an array of them.
 */
using System.Web;

namespace WelroMex.New_Core.Types.Internal
{
    public class InstanceSetting
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
