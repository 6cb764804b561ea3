/*
 * Lets the user pick a folder of DVR recordings, limits a date picker to the days that have
 * recordings, and exports one day's GPS tracks as a KML or CSV file. Folder scanning and export
 * work run on worker threads, and control updates are made on the UI thread. Each export reads the
 * metadata of every matching AVI file through GetDVRExportInfo, merges entries that share a key
 * with GroupExportInfo, and passes the result to MakeKML or WriteCsv. The two cancellation token
 * sources are shared with ExportDialogHost_DialogClosing, which cancels a running export when the
 * progress dialog is closed.
 */
using CsvHelper;
using MaterialDesignThemes.Wpf;
using Microsoft.WindowsAPICodePack.Dialogs;
using DordeDor.Extensions;
using GARRILIX.HDDVR.Shared;
using Serilog;
using SharpKml.Base;
using SharpKml.Dom;
using SharpKml.Dom.GX;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Path = System.IO.Path;
using Style = SharpKml.Dom.Style;
using Vector = SharpKml.Base.Vector;

namespace DordeDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Non-null only while a KML export runs; it is set before the worker starts and cleared
        /// before the dialog is closed, so the closing handler can tell whether there is anything
        /// to cancel.
        /// </summary>
        CancellationTokenSource _exportKMLCancellationTokenSource;
        /// <summary>
        /// The CSV export's counterpart of the KML source above, with the same lifetime.
        /// </summary>
        CancellationTokenSource _exportCSVCancellationTokenSource;
        /// <summary>
        /// KML colours are written as aabbggrr, not rrggbb, so the first byte is alpha. There are
        /// ten entries, one for each value GetLastDigit can return.
        /// </summary>
        private static List<string> ColorsHex = new List<string>() {
            "ff1400D2",
            "ff14F000",
            "ffFA7800",
            "ff1478FF",
            "ff781478",
            "ff7814F0",
            "ff78E678",
            "ffFA78F0",
            "ff1400AA",
            "ff14F08C",
        };
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The scan runs through Task.Run so the window stays responsive, and the button's progress
        /// indicator is shown until the scan finishes.
        /// </summary>
        private async void SelectFolder_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog();

            if (FolderPath.Text != null)
                dialog.InitialDirectory = FolderPath.Text;

            dialog.IsFolderPicker = true;
            dialog.Title = "Select Folder";

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                ButtonProgressAssist.SetIsIndicatorVisible(SelectFolder, true);

                await Task.Run(() => CheckForVideo(dialog.FileName));

                ButtonProgressAssist.SetIsIndicatorVisible(SelectFolder, false);
            }
        }

        /// <summary>
        /// Runs on a worker thread, so every control change goes through Dispatcher.Invoke. On
        /// success it fills the date picker and enables the exports; in every other case it reports
        /// "No files found.", clears the path and disables both export buttons.
        /// </summary>
        public void CheckForVideo(string folderPath)
        {
            var directoryInfo = new DirectoryInfo(folderPath);
            // Matches names of the form "1_*avi" in the folder and all its subfolders; the query
            // is lazy, so Any, First and the date projection below each enumerate it again.
            var files = directoryInfo.EnumerateFiles("1_*avi", SearchOption.AllDirectories);

            if (folderPath != null && directoryInfo.Exists && files.Any())
            {
                // Only the first file's name is tested for a date; if that one has none, the
                // folder is treated as empty even when other names would parse.
                if (files.First().Name.GetDate() != null)
                {
                    // Distinct, ascending recording days; names without a date are dropped rather
                    // than failing the scan.
                    var allDates = files.Select(f => f.Name)
                        .Select(f => f.GetDate())
                        .Where(d => d.HasValue)
                        .Select(d => d.Value)
                        .Distinct()
                        .OrderBy(d => d)
                        .ToList();

                    this.Dispatcher.Invoke(() =>
                    {
                        // Old blackouts are cleared first so the latest day can be selected even
                        // if a previously scanned folder had blacked it out.
                        SelectDate.BlackoutDates.Clear();
                        SelectDate.SelectedDate = allDates.Last();

                        var startDate = allDates.First();
                        var endDate = allDates.Last();

                        // Everything before the first recording day is blacked out, and the line
                        // after the loop blacks out everything after the last, so only the scanned
                        // range stays selectable.
                        SelectDate.BlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, startDate.AddDays(-1)));
                        // Days in that range with no recording are blacked out one by one.
                        // Example: days 1, 2 and 5 give daysBetween 4; i runs 0 to 3, testing days
                        // 1 to 4, so days 3 and 4 are blacked out. The last day needs no test
                        // because it is always in allDates. A span of one day or less cannot
                        // contain a gap, which is why the loop is skipped then.
                        var daysBetween = (endDate - startDate).TotalDays;

                        if (daysBetween > 1)
                        {
                            for (int i = 0; i < daysBetween; i++)
                            {
                                var currentDate = startDate.AddDays(i);

                                if (!allDates.Any(d => d == currentDate))
                                {
                                    SelectDate.BlackoutDates.Add(new CalendarDateRange(currentDate));
                                }
                            }
                        }

                        FolderPath.Text = folderPath;
                        SelectDate.BlackoutDates.Add(new CalendarDateRange(endDate.AddDays(1), DateTime.MaxValue));

                        SelectDate.IsEnabled = true;
                        ExportCSV.IsEnabled = true;
                        ExportKML.IsEnabled = true;

                    }, DispatcherPriority.ContextIdle);
                    return;
                }
            }

            this.Dispatcher.Invoke(() =>
            {
                DrawerText.Text = "No files found.";
                DrawerHost.OpenDrawerCommand.Execute(Dock.Top, DrawerHost);

                FolderPath.Text = "";
                ExportCSV.IsEnabled = false;
                ExportKML.IsEnabled = false;
            }, DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// SelectedDate is read with .Value; the export buttons are only enabled by CheckForVideo,
        /// which also sets a selected date.
        /// </summary>
        private async void ExportKML_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog();

            if (!string.IsNullOrEmpty(DefaultSaveDirectory))
                dialog.InitialDirectory = DefaultSaveDirectory;

            dialog.IsFolderPicker = false;
            dialog.Title = "Select Destination File";
            dialog.DefaultFileName = $"DVR_export_{SelectDate.SelectedDate.Value.ToString("yyyy-MM-dd")}.kml";
            dialog.DefaultExtension = ".kml";

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // All inputs are disabled while the export runs, so a second export or a folder
                // change cannot start and at most one token source is live.
                ExportKML.IsEnabled = false;
                ExportCSV.IsEnabled = false;
                SelectDate.IsEnabled = false;
                SelectFolder.IsEnabled = false;

                DialogHost.OpenDialogCommand.Execute(null, ExportDialogHost);
                ButtonProgressAssist.SetIsIndicatorVisible((sender as System.Windows.Controls.Button), true);

                // The folder path and the date are read on the UI thread before Task.Run, because
                // the worker cannot touch the controls.
                var folderPath = FolderPath.Text;
                var selectedDate = SelectDate.SelectedDate.Value.Date;

                // A fresh source for each export; the worker only sees the token, and the dialog's
                // closing handler cancels through the field.
                _exportKMLCancellationTokenSource = new CancellationTokenSource();
                var token = _exportKMLCancellationTokenSource.Token;

                await Task.Run(() =>
                {
                    var directoryInfo = new DirectoryInfo(folderPath);
                    // Only the selected day's files are exported. KML export orders them by the
                    // date in their name; CSV export orders them by name.
                    var files = directoryInfo.EnumerateFiles("1_*avi", SearchOption.AllDirectories)
                        .Where(f => f.Name.GetDate() == selectedDate)
                        .Distinct()
                        .OrderBy(f => f.Name.GetDate())
                        .ToList();

                    // After a cancellation GetDVRExportInfo returns an empty list, so the chosen
                    // file is still written, holding an empty Vehicles folder.
                    MakeKML(GetDVRExportInfo(files, token), dialog.FileName);
                });

                // The outcome is read from the token after the await, back on the UI thread.
                if (token.IsCancellationRequested)
                    DrawerText.Text = "Export KML Cancelled.";
                else
                    DrawerText.Text = "Export KML Complete";

                // Cleared before the close command below, so the closing handler it triggers finds
                // no source and does not cancel a finished export.
                _exportKMLCancellationTokenSource = null;

                DialogHost.CloseDialogCommand.Execute("KML", ExportDialogHost);
                DrawerHost.OpenDrawerCommand.Execute(Dock.Top, DrawerHost);
                ButtonProgressAssist.SetIsIndicatorVisible((sender as System.Windows.Controls.Button), false);

                ExportKML.IsEnabled = true;
                ExportCSV.IsEnabled = true;
                SelectDate.IsEnabled = true;
                SelectFolder.IsEnabled = true;

            }
        }
        /// <summary>
        /// Used as the save dialogs' starting folder when it is not empty.
        /// </summary>
        public string DefaultSaveDirectory { get; internal set; }

        /// <summary>
        /// Merges entries that share a Key: the first entry for a key is kept and the GPS points of
        /// every later one are appended to its list, so it is modified in place. Example: keys A,
        /// B, A give two entries, with A holding the points of the first and third.
        /// </summary>
        private List<DVRExportInfo> GroupExportInfo(List<DVRExportInfo> exportInfo)
        {
            var mergedInfo = new Dictionary<string, DVRExportInfo>();
            foreach (var info in exportInfo)
            {
                if (mergedInfo.ContainsKey(info.Key))
                {
                    mergedInfo[info.Key].GPSCoords.AddRange(info.GPSCoords);
                }
                else
                {
                    mergedInfo.Add(info.Key, info);
                }
            }

            return mergedInfo.Select(g => g.Value).ToList();
        }

        /// <summary>
        /// Returns the last decimal digit of |n|, so the result is always 0 to 9.
        /// Example: 13 becomes "13", then '3', then 3.
        /// </summary>
        private int GetLastDigit(int n)
        {
            return Convert.ToInt32(Math.Abs(n).ToString().Last().ToString());
        }

        /// <summary>
        /// Indexes with the same last digit share a colour, so 3, 13 and 23 all map to the fourth
        /// entry of ColorsHex.
        /// </summary>
        private Color32 GetColor(int index)
        {
            return Color32.Parse(ColorsHex[GetLastDigit(index)]);
        }

        /// <summary>
        /// Builds one placemark per entry inside a single "Vehicles" folder, each with its own
        /// style id ("wideLine" plus its position) and a colour that repeats every ten entries.
        /// </summary>
        private void MakeKML(List<DVRExportInfo> exportInfo, string destinationFile)
        {
            var kml = new Kml();

            var folder = new Folder() { Name = "Vehicles" };
            var i = 0;
            foreach (var info in exportInfo)
            {
                var style = new Style { Id = "wideLine" + i };
                style.Icon = new IconStyle { Icon = new IconStyle.IconLink(new Uri("http://maps.google.com/mapfiles/kml/shapes/track.png")), Color = GetColor(i) };
                style.Line = new LineStyle { Width = 3, Color = GetColor(i) };

                var placemark = new Placemark()
                {
                    Name = info.LicenseId?.Replace("\0", "") ?? ""
                };

                var track = new Track();

                // Points are added in timestamp order, and each one adds an angle, a coordinate
                // and a time, so the track's three lists stay the same length and aligned.
                foreach (var gpsInfo in info.GPSCoords.OrderBy(c => c.DateTime))
                {
                    track.AddAngle(new Angle(0, Convert.ToDouble(gpsInfo.TrackAngleTrueDegrees), 0));
                    track.AddCoordinate(new Vector
                    (
                        Convert.ToDouble(gpsInfo.Latitude),
                        Convert.ToDouble(gpsInfo.Longitude)
                    ));

                    track.AddWhen(gpsInfo.DateTime.DateTime);
                }

                placemark.Geometry = track;
                placemark.AddStyle(style);
                placemark.Description = new Description();

                folder.AddFeature(placemark);
                i++;
            }

            kml.Feature = folder;

            var serializer = new Serializer();
            // FileMode.Create replaces any existing file at the destination.
            using (var stream = new FileStream(destinationFile, FileMode.Create))
            {
                serializer.Serialize(kml, stream);
            }
        }

        /// <summary>
        /// Works in two passes: it first reads the metadata of each file, choosing the reader by
        /// the series its name indicates, then turns each result into a DVRExportInfo. A file that
        /// throws while being read is logged and skipped. All 800-series entries come before all
        /// 700-series entries, whatever the order of the files.
        /// </summary>
        private List<DVRExportInfo> GetDVRExportInfo(List<FileInfo> files, CancellationToken token)
        {
            var dvr800Metadata = new List<DVR800Metadata>();
            var dvr700Metadata = new List<DVR700Metadata>();

            foreach (var file in files)
            {
                // Cancellation is checked before each file; once requested, an empty list is
                // returned and already read metadata is discarded.
                if (token.IsCancellationRequested)
                    return new List<DVRExportInfo>();

                try
                {
                    var reader = new AVIReader();

                    if (file.Name.Is800Series())
                    {
                        dvr800Metadata.Add(reader.Read(file.FullName));
                    }
                    else if (file.Name.Is700Series())
                    {
                        dvr700Metadata.Add(reader.Read700(file.FullName));
                    }
                    else
                    {
                        Log.Information("File {file} was not detected as a valid filename.", file.Name);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Unable to read file {file}", file.FullName);
                }
            }

            var exportInfo = new List<DVRExportInfo>();

            foreach (var data in dvr800Metadata)
            {
                var info = new DVRExportInfo();

                // The v2 record is tested first and supplies the alias and username as well; the
                // other record type only supplies the licence id.
                if (data.RecordInfo2 is RecordFileInfo2v2 f)
                {
                    info.LicenseId = f.LicenseID;
                    info.Useralias = f.GetUseralias();
                    info.Username = f.GetUsername();
                }
                else if (data.RecordInfo2 is RecordFileInfo2 f2)
                {
                    info.LicenseId = f2.LicenseID;
                }


                if (data.GPSRecords != null)
                {
                    // Only points with an active fix and non-zero latitude and longitude are kept;
                    // a null GPS record fails the ActiveFix test, which runs first, so the later
                    // member access on Longitude is reached only for non-null records.
                    info.GPSCoords = data.GPSRecords.Where(r => r.GPSRecord?.ActiveFix == true && r.GPSRecord?.Latitude != 0.00M && r.GPSRecord.Longitude != 0.00M).Select(r => r.GPSRecord).ToList();
                }

                exportInfo.Add(info);
            }

            foreach (var data in dvr700Metadata)
            {
                var info = new DVRExportInfo();

                if (data.RecordInfo2 is RecordFileInfo2v2 f)
                {
                    info.LicenseId = f.LicenseID;
                    info.Useralias = f.GetUseralias();
                    info.Username = f.GetUsername();
                }
                else if (data.RecordInfo2 is RecordFileInfo2 f2)
                {
                    info.LicenseId = f2.LicenseID;
                }

                if (data.GPSRecords != null)
                {
                    // Same filter as the 800-series one, applied to the GPSInfo member of
                    // 700-series records.
                    info.GPSCoords = data.GPSRecords.Where(r => r.GPSInfo?.ActiveFix == true && r.GPSInfo?.Latitude != 0.00M && r.GPSInfo.Longitude != 0.00M).Select(r => r.GPSInfo).ToList();
                }

                exportInfo.Add(info);
            }

            // Catches a cancellation requested after the last file was read, so a cancelled export
            // never returns data.
            if (token.IsCancellationRequested)
                return new List<DVRExportInfo>();

            return GroupExportInfo(exportInfo);

        }

        /// <summary>
        /// Follows the KML export step for step, except that files are ordered by name and the
        /// writer is awaited inside the worker.
        /// </summary>
        private async void ExportCSV_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog();

            if (!string.IsNullOrEmpty(DefaultSaveDirectory))
                dialog.InitialDirectory = DefaultSaveDirectory;

            dialog.IsFolderPicker = false;
            dialog.Title = "Select Destination File";
            dialog.DefaultFileName = $"DVR_export_{SelectDate.SelectedDate.Value.ToString("yyyy-MM-dd")}.csv";
            dialog.DefaultExtension = ".csv";

            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                ExportKML.IsEnabled = false;
                ExportCSV.IsEnabled = false;
                SelectDate.IsEnabled = false;
                SelectFolder.IsEnabled = false;

                DialogHost.OpenDialogCommand.Execute(null, ExportDialogHost);
                ButtonProgressAssist.SetIsIndicatorVisible((sender as System.Windows.Controls.Button), true);

                var folderPath = FolderPath.Text;
                var selectedDate = SelectDate.SelectedDate.Value.Date;

                _exportCSVCancellationTokenSource = new CancellationTokenSource();
                var token = _exportCSVCancellationTokenSource.Token;

                await Task.Run(async () =>
                {
                    var directoryInfo = new DirectoryInfo(folderPath);
                    var files = directoryInfo.EnumerateFiles("1_*avi", SearchOption.AllDirectories)
                        .Where(f => f.Name.GetDate() == selectedDate)
                        .Distinct()
                        .OrderBy(f => f.Name)
                        .ToList();

                    // On cancellation the list is empty, so no data rows are written, but the
                    // destination file is still created.
                    await WriteCsv(GetDVRExportInfo(files, token), dialog.FileName);
                });

                if (!token.IsCancellationRequested)
                    DrawerText.Text = "Export CSV Complete";
                else
                    DrawerText.Text = "Export CSV Cancelled";

                _exportCSVCancellationTokenSource = null;

                DialogHost.CloseDialogCommand.Execute("CSV", ExportDialogHost);
                DrawerHost.OpenDrawerCommand.Execute(Dock.Top, DrawerHost);
                ButtonProgressAssist.SetIsIndicatorVisible((sender as System.Windows.Controls.Button), false);

                ExportKML.IsEnabled = true;
                ExportCSV.IsEnabled = true;
                SelectDate.IsEnabled = true;
                SelectFolder.IsEnabled = true;
            }
        }

        /// <summary>
        /// Writes one row per GPS point, repeating the entry's licence id, alias and username on
        /// each row; the anonymous type's property names become the column names.
        /// </summary>
        private async Task WriteCsv(List<DVRExportInfo> exportInfo, string destination)
        {
            using (var writer = new StreamWriter(destination))
            {
                var csv = new CsvWriter(writer);
                csv.WriteRecords(exportInfo.SelectMany(e =>
                {
                    return e.GPSCoords.Select(g => new
                    {
                        LicenseId = e.LicenseId?.Replace("\0", ""),
                        e.Useralias,
                        e.Username,
                        Timestamp = g.DateTime,
                        g.Latitude,
                        g.Longitude,
                        g.SpeedInMph,
                        DegreesTrue = g.TrackAngleTrueDegrees
                    });
                }));
                // Flushed before the StreamWriter is disposed at the end of the using block.
                await csv.FlushAsync();
            }
        }

        /// <summary>
        /// Only one export can run at a time, so at most one source is non-null; when an export
        /// closes the dialog itself both are already null and nothing is cancelled.
        /// </summary>
        private void ExportDialogHost_DialogClosing(object sender, DialogClosingEventArgs eventArgs)
        {
            if (_exportKMLCancellationTokenSource != null)
                _exportKMLCancellationTokenSource.Cancel();
            else if (_exportCSVCancellationTokenSource != null)
                _exportCSVCancellationTokenSource.Cancel();
        }
    }
}
