/*
 * Describes one firmware file for a device series and reads two version strings from its file
 * name. The first run of digits becomes RsVersion and the second becomes TsVersion. Either one
 * stays null when the name has too few digit runs.
 */
using System.Text.RegularExpressions;

namespace Home.Core.Models.FirmwareUpdate
{
    public class FirmwareFile
    {
        public WeltaviaDeviceSeries DeviceSeries { get; private set; }
        public string RsVersion { get; private set; }
        public string TsVersion { get; private set; }
        public string FilePath { get; private set; }

        public FirmwareFile(WeltaviaDeviceSeries deviceSeries, string filePath)
        {
            DeviceSeries = deviceSeries;
            FilePath = filePath;

            // The extension is stripped first, so digits in it never count as a version.
            parseVersionsFromFileName(System.IO.Path.GetFileNameWithoutExtension(filePath));
        }

        private void parseVersionsFromFileName(string firmwareFileName)
        {
            // For a name like "fw12_34" the matches are "12" and "34". Any further digit runs are
            // ignored.
            Regex regex = new Regex(@"([0-9]+)");
            var match = regex.Match(firmwareFileName);
            if (match.Success) RsVersion = match.Value;
            match = match.NextMatch();
            if (match.Success) TsVersion = match.Value;
        }

        public override string ToString()
        {
            return string.Format("FirmwareFile: [DeviceSeries: {0} RsVersion: {1} TsVersion: {2} \n {3}]", DeviceSeries, RsVersion, TsVersion, FilePath);
        }
    }
}
