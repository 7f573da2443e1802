/*
 * Gives static access to library-wide information: error message text, core and utility versions,
 * the API list, and the versions of the wrapper and of this assembly packed into ints. APIInfos
 * and WrapperVer are computed once and cached in static fields.
 */
using System;
using Fenbeno.RTBBLib.Wrapper;
using System.Reflection;

namespace Fenbeno.RTBBLib
{
    public static class Helper
    {
        public struct APIInfo
        {
            public string Name;
            public int Version;
            public int APILevel;
        }

        #region ~~~ helper of info ~~~
        public static string GetErrorMsg(int errCode)
        {
            return APIHelper.ConvertErrorMsg(errCode);
        }

        public static int CoreLibVer => APIHelper.GetCoreLibVer();

        static private APIInfo[] infoList = null;
        public static APIInfo[] APIInfos
        {
            get
            {
                if (infoList == null)
                {
                    // The returned status is discarded and infos is used as returned. The copy is
                    // built once, and later reads return the same array.
                    _ = APIHelper.GetAPIList(out Wrapper.APIInfo[] infos);
                    infoList = new APIInfo[infos.Length];
                    for (int i = 0; i < infos.Length; i++)
                    {
                        infoList[i].Version = infos[i].Version;
                        infoList[i].Name = infos[i].Name;
                        infoList[i].APILevel = infos[i].APILevel;
                    }
                }
                return infoList;
            }
        }

        public static int BBUtilVer => APIHelper.GetBridgebaordUtilitiesVersion();

        public static int BBUtilVerCheck => APIHelper.CheckBridgeboardUtilitiesVersion();

        static private int wrapperVer = -1;
        public static int WrapperVer
        {
            get
            {
                // Each dot- or comma-separated part takes four bits: "1.2.3" gives ((1<<4|2)<<4)|3
                // = 0x123 = 291. Non-numeric parts still shift but add 0, and a failed query keeps
                // -1 so the next read tries again.
                if (wrapperVer < 0 && APIHelper.GetWrapperVersion(out string ver) == 0)
                {
                    ver = ver.Replace('.', ',');
                    var parts = ver.Split(',');

                    wrapperVer = 0;
                    foreach (string part in parts)
                    {
                        wrapperVer <<= 4;
                        if (int.TryParse(part, out int partValue))
                        {
                            wrapperVer += partValue;
                        }
                    }
                }

                return wrapperVer;
            }
        }

        public static int CLRLibVer
        {
            get
            {
                Version assemblyVersion = Assembly.GetExecutingAssembly().GetName().Version;
                return (assemblyVersion.Major << 12 | assemblyVersion.Minor << 8 | assemblyVersion.Build << 4 | assemblyVersion.Revision);
            }
        }
        #endregion ~~~ helper of info ~~~
    }
}
