/*
 * Stamps each analytics record with common context: event name, client time and time zone, device,
 * operating system and build details, account identifiers, and a fresh GUID. Each event class
 * calls SetData first on its record. The static and instance helpers turn Unity's platform and
 * system info into short strings for those fields.
 */
namespace Valleza.Analytics.Objects
{
    using System;
    using ValviLix.Analytics;
    using UnityEngine;

    /// <summary>The meta data object.</summary>
    public class MetaDataObject
    {
        /// <summary>Initializes a new instance of the <see cref="MetaDataObject" /> class.</summary>
        public MetaDataObject()
        {
        }

        /// <summary>Sets the data.</summary>
        /// <param name="analyticsRecord">The analytics record.</param>
        public void SetData(IAnalyticsRecord analyticsRecord)
        {
            // The record's own name is repeated as a field so each row carries its event type.
            analyticsRecord.Add("event_name", analyticsRecord.RecordName);
            // The o format gives a round-trip ISO 8601 timestamp.
            analyticsRecord.Add("client_event_time", FApp.UtcNow.ToString("o"));
            TimeZone curZone = TimeZone.CurrentTimeZone;
            // The offset is taken at the local time FApp.Now, so any daylight-saving shift in
            // effect at that moment is included.
            TimeSpan currentOffset = curZone.GetUtcOffset(FApp.Now);
            // Only the whole-hour part of the offset is kept: an offset of +5:30 is sent as 5 and
            // -3:30 as -3.
            analyticsRecord.Add("client_timezone", currentOffset.Hours.ToString());
            analyticsRecord.Add("advertiser_id", GetAdvertiserId());
            analyticsRecord.Add("platform", GetPlatformString());
            analyticsRecord.Add("os_version", GetOSVersion());
            analyticsRecord.Add("os_version_full", GetFullOperatingSystemVersion());
            analyticsRecord.Add("country_code", FLoc.CurrentCountryCode);
            analyticsRecord.Add("device_name", GetDeviceName());
            analyticsRecord.Add("device_model", SystemInfo.deviceModel);
            analyticsRecord.Add("binary_version", FVersionInfo.GetVersionString());
            analyticsRecord.Add("data_version", FVersionInfo.BuildNumber.ToString());
            analyticsRecord.Add("valvilix_sdk_version", "0.1");
            analyticsRecord.Add("valleza_telemetry_version", "0.1");
            // A new GUID is generated on each call, giving every record a distinct id even when
            // its other fields match.
            analyticsRecord.Add("guid", System.Guid.NewGuid().ToString());
            // Resolution is written as width x height, for example 1136x640.
            analyticsRecord.Add("device_resolution", Futile.Screen.Width + "x" + Futile.Screen.Height);
            analyticsRecord.Add("playfab_title_id", PlayFab.PlayFabSettings.TitleId);
            analyticsRecord.Add("playfab_user_id", Valleza.Server.FServer.Auth.AccountId);
            analyticsRecord.Add("device_id", GetIdForVendor());
            analyticsRecord.Add("is_release_build", 1);
        }

        /// <summary>Gets the full operating system version.</summary>
        /// <returns>The full operating system version.</returns>
        public static string GetFullOperatingSystemVersion()
        {
            return SystemInfo.operatingSystem;
        }

        /// <summary>Gets the name of the device.</summary>
        /// <returns>The device name.</returns>
        public static string GetDeviceName()
        {
            return SystemInfo.deviceName;
        }

        /// <summary>Gets the advertiser identifier.</summary>
        /// <returns>The Advertiser ID.</returns>
        public static string GetAdvertiserId()
        {
            // Returns a fixed string rather than a platform advertising id.
            return "not-configured";
        }

        /// <summary>The get device identifier.</summary>
        /// <returns>the vendor id.</returns>
        public static string GetIdForVendor()
        {
            // Uses Unity's per-device unique identifier as the device id.
            return SystemInfo.deviceUniqueIdentifier;
        }

        /// <summary>Gets the os version.</summary>
        /// <returns>The OS version.</returns>
        public string GetOSVersion()
        {
            string osVersion = string.Empty;
            // For each known platform, the platform's prefix is stripped from
            // SystemInfo.operatingSystem and the text up to the first space is kept. Android OS 9
            // / API-28 becomes 9, and iPhone OS 14.4, which has no further space, stays 14.4.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                    // Replace removes the prefix anywhere in the string, not only at its start,
                    // and leaves the text unchanged when the prefix is absent.
                    string osxVersion = SystemInfo.operatingSystem.Replace("Mac OS X ", string.Empty);
                    int osxIndex = osxVersion.IndexOf(" ");
                    // An index of 0 or -1, meaning a leading space or no space, keeps the whole
                    // remainder.
                    if (osxIndex > 0)
                    {
                        osVersion = osxVersion.Substring(0, osxIndex);
                    }
                    else
                    {
                        osVersion = osxVersion;
                    }

                    break;
                case RuntimePlatform.WindowsEditor:
                    string windowsVersion = SystemInfo.operatingSystem.Replace("Windows ", string.Empty);
                    int windowIndex = windowsVersion.IndexOf(" ");
                    if (windowIndex > 0)
                    {
                        osVersion = windowsVersion.Substring(0, windowIndex);
                    }
                    else
                    {
                        osVersion = windowsVersion;
                    }

                    break;
                case RuntimePlatform.IPhonePlayer:
                    string iphoneVersion = SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
                    int iphoneIndex = iphoneVersion.IndexOf(" ");
                    if (iphoneIndex > 0)
                    {
                        osVersion = iphoneVersion.Substring(0, iphoneIndex);
                    }
                    else
                    {
                        osVersion = iphoneVersion;
                    }

                    break;
                case RuntimePlatform.Android:
                    string androidVersion = SystemInfo.operatingSystem.Replace("Android OS ", string.Empty);
                    int androidIndex = androidVersion.IndexOf(" ");
                    if (androidIndex > 0)
                    {
                        osVersion = androidVersion.Substring(0, androidIndex);
                    }
                    else
                    {
                        osVersion = androidVersion;
                    }

                    break;
                // Any other platform reports 0.
                default:
                    osVersion = "0";
                    break;
            }

            return osVersion;
        }

        /// <summary>Gets the platform string.</summary>
        /// <returns>The platform string.</returns>
        public string GetPlatformString()
        {
            string strResult = string.Empty;
            // Both editor platforms map to editor, and platforms outside the four listed report
            // unknown.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                    strResult = "editor";
                    break;
                case RuntimePlatform.IPhonePlayer:
                    strResult = "ios";
                    break;
                case RuntimePlatform.Android:
                    strResult = "android";
                    break;
                default:
                    strResult = "unknown";
                    break;
            }

            return strResult;
        }
    }
}
