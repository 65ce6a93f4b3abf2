/*
 * Checks and updates a connected cutter's firmware over a Bluetooth device link. The cutter model
 * comes from the device name at construction. It picks the bundled and first-fast versions used by
 * CheckFirmwareVersion and the embedded firmware file streamed by UpdateFirmware.
 * VersionCheckIsRequired and SaveFirmwareSettings share a fingerprint of the bundled versions
 * stored in settings, so a check is asked for again only when those versions change. Each device
 * exchange sends a command and reads one reply ending in the terminator character.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Diagnostics;
using Plugin.Permissions;
using System.Threading;
using DraveBex.Settings;
using DraveBex.BluetoothLE;
using BRADETO.XamarinFormsUtils;

namespace DraveBex.Cutting
{
    public class Firmware
    {
        /// <summary>
        /// Resolved once when the type is first used and shared by all instances.
        /// </summary>
        static ICrossLog crossLog = DependencyService.Get<ICrossLog>();

        static void Log(string message) => crossLog.Info("SGFirmware", message);

        static Version portrait3BundledFirmwareVersionOld = new Version(1, 5);
        static Version portrait3BundledFirmwareVersion = new Version(5, 2);
        static Version portrait3firstFastFirmwareVersion = new Version(5, 1);

        static Version portrait4BundledFirmwareVersion = new Version(1, 2);
        static Version portrait4firstFastFirmwareVersion = new Version(1, 0);

        static Version cameo4BundledFirmwareVersionOld = new Version(1, 20);
        static Version cameo4BundledFirmwareVersion = new Version(5, 5);
        static Version cameo4firstFastFirmwareVersion = new Version(5, 4);

        static Version cameo5BundledFirmwareVersion = new Version(1, 4);
        static Version cameo5firstFastFirmwareVersion = new Version(1, 0);

        static Version cameoProMk2BundledFirmwareVersion = new Version(1, 6);
        static Version cameoProMk2firstFastFirmwareVersion = new Version(1, 4);

        static Version curio2BundledFirmwareVersion = new Version(1, 14);
        static Version curio2firstFastFirmwareVersion = new Version(1, 5);

        /// <summary>
        /// Fingerprint of the current bundled versions, compared with and stored in
        /// settings.LastFirmwareVersions; changing any of those bundled versions changes this
        /// string.
        /// </summary>
        static string lastVersions = $"{nameof(portrait3BundledFirmwareVersion)}={portrait3BundledFirmwareVersion}," +
            $"{nameof(portrait4BundledFirmwareVersion)}={portrait4BundledFirmwareVersion}," +
            $"{nameof(cameo4BundledFirmwareVersion)}={cameo4BundledFirmwareVersion}," +
            $"{nameof(cameo5BundledFirmwareVersion)}={cameo5BundledFirmwareVersion}" +
            $"{nameof(curio2BundledFirmwareVersion)}={curio2BundledFirmwareVersion}," +
            $"{nameof(cameoProMk2BundledFirmwareVersion)}={cameoProMk2BundledFirmwareVersion}";

        static byte[] getFirmwareVersionGpgl1 = new byte[] { 0x46, 0x47, 0x03 };
        static byte[] getFirmwareVersionGpgl = new byte[] { 0x1B, 0x11 };

        static byte[] getFirmwareUpdateStatusGpgl = new byte[] { 0x1B, 0x12 };
        static byte[] cancelFirmwareUpdateGpgl = new byte[] { 0x1B, 0x13 };

        const Char Terminator = '\x03';

        /// <summary>
        /// True only for the Cameo 4 Pro ID.
        /// </summary>
        public bool UpdateIsCritical
        {
            get
            {
                return cutter.CutterSpecID == CutterSpec.CutterCameo4pro;
            }
        }

        private CutterSpec cutter;
        private ISRTBluetoothDevice device;
        private ISettings settings;

        public Firmware(ISRTBluetoothDevice device, ISettings settings)
        {
            this.device = device;
            this.settings = settings;
            this.cutter = CutterSpec.CreateFromDeviceName(device.Name);
        }

        /// <summary>
        /// True only for models that have a firmware entry below, and only while the saved
        /// fingerprint differs from lastVersions. After SaveFirmwareSettings it stays false until a
        /// bundled version changes.
        /// </summary>
        public bool VersionCheckIsRequired =>
            (cutter.CutterSpecID == CutterSpec.CutterPortrait3 ||
            cutter.IsPortrait4 ||
            cutter.IsCameo4X ||
            cutter.IsCameo5X ||
            cutter.IsCurio2 ||
            cutter.IsCameoProMk2) &&
            settings.LastFirmwareVersions != lastVersions;

        public void SaveFirmwareSettings()
        {
            settings.LastFirmwareVersions = lastVersions;
        }

        /// <summary>
        /// Models without an entry return Updated without talking to the device. Otherwise the last
        /// space-separated word of the reply, minus a leading V, is parsed as a Version. A failed
        /// send or an unparsable or empty reply throws ApplicationException.
        /// </summary>
        public async Task<FirmwareVersionCheckResult> CheckFirmwareVersion()
        {
            Version bundledVersionOld = new Version();
            bool oldChipSupport = false;
            Version bundledVersion, firstFastVersion;
            switch (this.cutter.CutterSpecID)
            {
                case CutterSpec.CutterPortrait3:
                    bundledVersion = portrait3BundledFirmwareVersion;
                    bundledVersionOld = portrait3BundledFirmwareVersionOld;
                    firstFastVersion = portrait3firstFastFirmwareVersion;
                    oldChipSupport = true;
                    break;
                case CutterSpec.CutterPortrait4:
                    bundledVersion = portrait4BundledFirmwareVersion;
                    firstFastVersion = portrait4firstFastFirmwareVersion;
                    break;
                case CutterSpec.CutterCameo4pro:
                case CutterSpec.CutterCameo4:
                case CutterSpec.CutterCameo4plus:
                    bundledVersion = cameo4BundledFirmwareVersion;
                    bundledVersionOld = cameo4BundledFirmwareVersionOld;
                    firstFastVersion = cameo4firstFastFirmwareVersion;
                    oldChipSupport = true;
                    break;
                case CutterSpec.CutterCameo5:
                case CutterSpec.CutterCameo5plus:
                    bundledVersion = cameo5BundledFirmwareVersion;
                    firstFastVersion = cameo5firstFastFirmwareVersion;
                    break;
                case CutterSpec.CutterCameoProMk2:
                    bundledVersion = cameoProMk2BundledFirmwareVersion;
                    firstFastVersion = cameoProMk2firstFastFirmwareVersion;
                    break;
                case CutterSpec.CutterCurio2:
                    bundledVersion = curio2BundledFirmwareVersion;
                    firstFastVersion = curio2firstFastFirmwareVersion;
                    break;
                default:
                    return FirmwareVersionCheckResult.Updated;
            }

            if (!await device.SendData(getFirmwareVersionGpgl1, true))
            {
                throw new System.ApplicationException();
            }

            var response = await device.ReadAsync();

            var tparts = response.TrimEnd(Terminator).Split(' ', StringSplitOptions.RemoveEmptyEntries);

            if (Version.TryParse(tparts.LastOrDefault()?.TrimStart('V'), out Version version))
            {
                // Starts as Outdated and gains the Fast and Updated flags. Example for a Cameo 4
                // reply ending in V5.04: version 5.4 reaches first-fast 5.4, so Fast is set. It is
                // below bundled 5.5 and has major 5, so Updated is not.
                var result = FirmwareVersionCheckResult.Outdated;

                if (version.CompareTo(firstFastVersion) >= 0)
                    result |= FirmwareVersionCheckResult.Fast;

                // The old-chip branch accepts a major-1 firmware at or above the old bundled
                // version. For a Cameo 4, 1.20 passes here though it is below 5.5, and it is not
                // Fast.
                if ((oldChipSupport && (version.Major == 1) && (version.CompareTo(bundledVersionOld) >= 0))
                    || (version.CompareTo(bundledVersion) >= 0))
                    result |= FirmwareVersionCheckResult.Updated;

                return result;
            }
            else
            {
                throw new System.ApplicationException();
            }
        }

        /// <summary>
        /// Reads the version string again to choose the embedded file, and requires the device's
        /// update status to be -1 before sending. It then streams the file with progress and
        /// cancellation, and reports success only when the final status is 0. It returns false
        /// without sending when no file is chosen or the status check fails, and returns false when
        /// the stream send reports failure.
        /// </summary>
        public async Task<bool> UpdateFirmware(IProgress<double> progress, CancellationToken cancellation)
        {
            device.Sync();

            if (!await device.SendData(getFirmwareVersionGpgl))
            {
                throw new System.ApplicationException();
            }

            string str = await device.ReadAsync();

            if (str == null)
            {
                throw new System.ApplicationException();
            }

            string firmwareResName = "DraveBex.Resources.Firmwares.";

            switch (cutter.CutterSpecID)
            {
                // Portrait 3 and Cameo 4 families choose between two files from the lower-cased
                // reply, which must contain the model word. " v5" wins over " v1" when both appear
                // because it is tested last; with neither, nothing is sent.
                case CutterSpec.CutterPortrait3:
                    {
                        string firmwareFile = "";
                        if (str.ToLower().Contains("portrait"))
                        {
                            if (str.ToLower().Contains(" v1"))
                                firmwareFile = "Portrait3_V105_R0002.S";
                            if (str.ToLower().Contains(" v5"))
                                firmwareFile = "Portrait3_V502_R0002.S";
                        }
                        if (firmwareFile == "") return false;
                        firmwareResName += firmwareFile;
                        break;
                    }

                case CutterSpec.CutterPortrait4:
                    {
                        firmwareResName += "Portrait4_V102_R0002.S";
                        break;
                    }

                case CutterSpec.CutterCameo4pro:
                case CutterSpec.CutterCameo4:
                case CutterSpec.CutterCameo4plus:
                    {
                        string firmwareFile = "";
                        if (str.ToLower().Contains("cameo"))
                        {
                            if (str.ToLower().Contains(" v1"))
                                firmwareFile = "CAMEO4_V120_R0002.S";
                            if (str.ToLower().Contains(" v5"))
                                firmwareFile = "CAMEO4_V505_R0002.S";
                        }
                        if (firmwareFile == "") return false;
                        firmwareResName += firmwareFile;
                        break;
                    }

                case CutterSpec.CutterCameo5:
                case CutterSpec.CutterCameo5plus:
                    firmwareResName += "CAMEO5_V104_R0002.S";
                    break;

                case CutterSpec.CutterCurio2:
                    firmwareResName += "CURIO2_V114_R0003.S";
                    break;

                case CutterSpec.CutterCameoProMk2:
                    firmwareResName += "CAMEOProMark2_V1.06_R0002.S";
                    break;

                default:
                    return false;
            }

            // Any status other than -1, including -2 from a failed exchange, stops here before
            // anything is streamed.
            int statusCode = await this.getFirmwareUpdateStatus(cancellation);

            if (statusCode != -1)
                return false;

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            try
            {
                // The firmware file is an embedded resource of this assembly, named by the prefix
                // plus the chosen file.
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(firmwareResName))
                {
                    if (!await device.SendStream(stream, progress, cancellation))
                        return false;
                }
            }
            catch (Exception e)
            {
                // Any exception while streaming first cancels the update on the device. The status
                // read below uses CancellationToken.None so the caller's cancelled token cannot
                // stop it before the exception is rethrown.
                await device.SendData(cancelFirmwareUpdateGpgl);
                // read till the cancellation is completed
                await getFirmwareUpdateStatus(CancellationToken.None);
                throw;
            }

            stopWatch.Stop();
            TimeSpan ts = stopWatch.Elapsed;

            return await this.getFirmwareUpdateStatus(cancellation) == 0;
        }

        /// <summary>
        /// Sends the status command and parses the terminator-trimmed reply as an integer. Returns
        /// -2 for a failed send or a non-integer reply, otherwise the parsed code.
        /// </summary>
        async Task<int> getFirmwareUpdateStatus(CancellationToken cancellation)
        {
            if (!await device.SendData(getFirmwareUpdateStatusGpgl, false, cancellation))
                return -2;

            if (int.TryParse((await device.ReadAsync()).TrimEnd(Terminator), out int code))
                return code;
            else
                return -2;
        }
    }
}
