/*
 * Gathers device, OS, runtime and application facts into a SymeFen.DeviceInfo in one Build call.
 * Each field comes from a small helper that reads Android build constants, system services,
 * /proc/meminfo, display metrics or package info. The device id is a random GUID kept in
 * Xamarin.Essentials Preferences, so it stays the same across launches until the app's preferences
 * are cleared. The operator and memory helpers return fixed fallbacks ("none" and -1) instead of
 * empty or failing results.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Util;
using Xamarin.Essentials;

namespace RALLAREX.OBRORO.Droid.Platform
{
    public static class DeviceInfoBuilder
    {
        /// <summary>
        /// Preferences key under which the generated device id is stored.
        /// </summary>
        private const string DEVICE_ID = "DEVICE_ID";

        // DeviceInformation
        public static SymeFen.DeviceInfo Build()
        {
            return new SymeFen.DeviceInfo
            {
                DeviceUniqueId = GetDeviceUniqueId(),
                DeviceModel = Android.OS.Build.Model,
                DeviceManufacturer = Android.OS.Build.Manufacturer,
                DeviceMobileOperator = GetMobileOperator(),
                DeviceTotalMemory = GetDeviceTotalMemory(),
                DeviceTotalCPUs = System.Environment.ProcessorCount,
                DeviceLocale = CultureInfo.CurrentUICulture.Name,
                OSVersion = Android.OS.Build.VERSION.Release,
                OS = "Android",
                CLRVersion = System.Environment.Version.ToString(),
                ApplicationName = Android.App.Application.Context.ApplicationInfo.LoadLabel(
                        Android.App.Application.Context.PackageManager),
                ApplicationVersion = GetApplicationVersion(),
                DeviceResolution = GetDeviceResolution(),
            };
        }

        static string GetDeviceUniqueId()
        {
            // The null default marks the first run. A new GUID is generated and saved only then,
            // so every later call returns the same string.
            string buildId = Preferences.Get(DEVICE_ID, null);

            if (buildId == null)
            {
                buildId = System.Guid.NewGuid().ToString();
                Preferences.Set(DEVICE_ID, buildId);
            }
            return buildId;
        }

        static string GetMobileOperator()
        {
            var androidContext = global::Android.App.Application.Context;
            var telephonyManager = (TelephonyManager)androidContext.GetSystemService(Context.TelephonyService);

            var mobileOperatorName = telephonyManager.NetworkOperatorName;
            // The name is already copied into a managed string, so the Java wrapper can be
            // disposed before the value is used.
            telephonyManager.Dispose();

            // With no SIM or no registered network the name comes back empty, and "none" is
            // reported instead.
            if (string.IsNullOrEmpty(mobileOperatorName))
            {
                mobileOperatorName = "none";
            }

            return mobileOperatorName;
        }

        static long GetDeviceTotalMemory()
        {
            // -1 tells the consumer that total memory could not be read.
            long result = -1;

            try
            {
                using (var reader = new Java.IO.FileReader("/proc/meminfo"))
                using (var buffereader = new Java.IO.BufferedReader(reader, 8192))
                {
                    // Only the first line of /proc/meminfo is parsed, and it is expected to read
                    // "MemTotal: <n> kB". The figure is in kibibytes, so "MemTotal: 3891504 kB"
                    // gives 3891504 * 1024 = 3984900096 bytes. If the line doesn't match, the
                    // group value is empty and Convert.ToInt64 throws, which ends in the catch and
                    // -1.
                    var line = buffereader.ReadLine();
                    var value = new Regex(@"MemTotal:\s+(\d+)").Match(line).Groups[1];
                    var totalMem = Convert.ToInt64(value.Value);
                    result = totalMem * 1024;
                }
            }
            catch (Exception)
            {
                result = -1;
            }

            return result;
        }

        static SymeFen.DeviceResolution GetDeviceResolution()
        {
            // Raw pixels are divided by the density scale factor to get density-independent units.
            // For example, 1080 px at density 2.625 gives 411.43, which the int cast truncates to
            // 411.
            DisplayMetrics metrics = Android.Content.Res.Resources.System.DisplayMetrics;
            int width = (int)(metrics.WidthPixels / Android.Content.Res.Resources.System.DisplayMetrics.Density); // WidthPixels = horizontal resolution; Density = Pixel ratio, not quite devices DPI (incorrect naming)
            int height = (int)(metrics.HeightPixels / Android.Content.Res.Resources.System.DisplayMetrics.Density); // HeightPixels = vertical resolution; Density = Pixel ratio, not quite devices DPI (incorrect naming)

            return new SymeFen.DeviceResolution
            {
                Width = width,
                Height = height
            };
        }

        static string GetApplicationVersion()
        {
            // Joins the version name and build number with a dot, so version "2.3" with build "45"
            // yields "2.3.45".
            return string.Format("{0}.{1}", AppInfo.VersionString, GetBuildString());
        }

        static string GetBuildString()
        {
            // From API 28 (Pie) the Xamarin.Essentials build string is used. Older systems read
            // the int VersionCode straight from PackageManager, a field deprecated from that
            // level.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                return AppInfo.BuildString;
            }

            var versionCode = 0;

            using (var pInfo = global::Android.App.Application.Context.PackageManager.GetPackageInfo(
                global::Android.App.Application.Context.PackageName, PackageInfoFlags.MetaData))
            {
                versionCode = pInfo.VersionCode;
            }

            return versionCode.ToString(CultureInfo.InvariantCulture);
        }
    }
}
