/*
 * Builds the server addresses for asset bundle updates: the checklist URL and the download URL of
 * each listed file. Both start from one folder path, which is chosen by the LocalConfiguration dev
 * flag that is set, followed by the "v"-prefixed bundle version and the platform folder name. Host
 * and port come from the current server config and are read again on every access, so a server
 * switch applies to the next call.
 */
using System;
using UnityEngine;
using Telnenex.SailCraft.Utils;

namespace Telnenex.SailCraft.AssetBundle
{
    public class AssetConfig
    {
        /// <summary>
        /// Shared by CheckUpdateUrl and GetFileDownloadUrl, so both the checklist and the bundle
        /// files are fetched over plain HTTP.
        /// </summary>
        private const string CHECK_UPDATE_URI_SCHEME = "http";
        private const string BUNDLE_VERSION_FORMAT = "v{0}";

        public static string AssetBundleVersion
        {
            get
            {
                // With a BundleVersion of 1.2.0 this yields "v1.2.0", the version folder that
                // appears in every bundle path.
                return string.Format(BUNDLE_VERSION_FORMAT, BundleVersionChecker.BundleVersion);
            }
        }

        private static string PlatformAssetBundleFilesPath
        {
            get
            {
                // The flags are tested in this order and the first one that is set wins; with none
                // set, the release folder is used. Each result ends with the version folder and
                // then the platform folder, so android and ios bundles never share a folder.
                if (LocalConfiguration.IsDev8885)
                {
                    return string.Format("SailCraft/AssetBundle_Dev_8885/{0}/{1}", AssetBundleVersion, AssetConfig.Platform);
                }
                else if (LocalConfiguration.IsDev8889)
                {
                    return string.Format("SailCraft/AssetBundle_Dev_8889/{0}/{1}", AssetBundleVersion, AssetConfig.Platform);
                }
                else if (LocalConfiguration.IsDev8881)
                {
                    return string.Format("SailCraft/AssetBundle_Dev_8881/{0}/{1}", AssetBundleVersion, AssetConfig.Platform);
                }
                else
                {
                    return string.Format("SailCraft/AssetBundle/{0}/{1}", AssetBundleVersion, AssetConfig.Platform);
                }
            }
        }

        /// <summary>
        /// checklist.txt，记录Assetbundles路径下的每个Assetbundle文件到md5值和最后修改时间对照表
        /// </summary>
        private static string CheckUpdatePath
        {
            get
            {
                return string.Format("{0}/checklist.txt", AssetConfig.PlatformAssetBundleFilesPath);
            }
        }

        private static string CheckUpdateHost
        {
            get
            {
                return LocalConfiguration.Instance.CurrentServerConfig.assetBundleCheckUpdateHost;
            }
        }

        private static int CheckUpdatePort
        {
            get
            {
                return LocalConfiguration.Instance.CurrentServerConfig.assetBundleCheckUpdatePort;
            }
        }

        public static string CheckUpdateUrl
        {
            get
            {
                // The checklist sits at the root of the platform folder; UriBuilder joins scheme,
                // host, port and path into one absolute URL.
                UriBuilder sBuilder = new UriBuilder(CHECK_UPDATE_URI_SCHEME, AssetConfig.CheckUpdateHost, AssetConfig.CheckUpdatePort, AssetConfig.CheckUpdatePath);
                return sBuilder.Uri.ToString();
            }
        }

        public static string GetFileDownloadUrl(CheckListItemInfo checkListItem)
        {
            // Both branches build the same path and differ only in whether the port is passed to
            // UriBuilder, so port 80 relies on the http default.
            if (CheckUpdatePort == 80)
            {
                UriBuilder sBuilder = new UriBuilder(CHECK_UPDATE_URI_SCHEME, AssetConfig.CheckUpdateHost);

                var fileName = checkListItem.fileName;

                // A patchVersion above zero points into the patch subfolder: patch version 2 of
                // a.dat becomes "<platform folder>/patch/2/a.dat", while 0 gives "<platform
                // folder>/a.dat".
                if (checkListItem.patchVersion > 0)
                {
                    sBuilder.Path = string.Format("{0}/patch/{1}/{2}", AssetConfig.PlatformAssetBundleFilesPath, checkListItem.patchVersion, fileName);
                }
                else
                {
                    sBuilder.Path = string.Format("{0}/{1}", AssetConfig.PlatformAssetBundleFilesPath, fileName);
                }

                return sBuilder.ToString();
            }
            else
            {
                UriBuilder sBuilder = new UriBuilder(CHECK_UPDATE_URI_SCHEME, AssetConfig.CheckUpdateHost, CheckUpdatePort);

                var fileName = checkListItem.fileName;

                if (checkListItem.patchVersion > 0)
                {
                    sBuilder.Path = string.Format("{0}/patch/{1}/{2}", AssetConfig.PlatformAssetBundleFilesPath, checkListItem.patchVersion, fileName);
                }
                else
                {
                    sBuilder.Path = string.Format("{0}/{1}", AssetConfig.PlatformAssetBundleFilesPath, fileName);
                }

                return sBuilder.ToString();
            }
        }
        /// <summary>
        /// Get the current platform name for asset bundle resources which need to be differ from one another.
        /// </summary>
        public static string Platform
        {
            get
            {
                // Any platform not listed below, including the editor, falls back to "android".
                string res = "android";
                switch (UnityEngine.Application.platform)
                {
                    case UnityEngine.RuntimePlatform.Android:
                        res = "android";
                        break;
                    case UnityEngine.RuntimePlatform.IPhonePlayer:
                        res = "ios";
                        break;
                    case UnityEngine.RuntimePlatform.OSXPlayer:
                        res = "mac";
                        break;
                    case UnityEngine.RuntimePlatform.WindowsPlayer:
                        res = "win";
                        break;
                }
                return res;
            }
        }

        /// <summary>
        /// only work for now test settle
        /// </summary>
        public static bool sJustUseLocalStreamingAssetBundle = false;
    }
}
