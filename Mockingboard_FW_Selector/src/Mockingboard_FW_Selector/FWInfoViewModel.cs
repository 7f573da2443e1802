/*
 * Wraps one parsed firmware file as a grid row and runs its download. Column0 to Column2 expose
 * category, format and version text for the grid. The status, info text, colour, progress and
 * close-button properties drive the shared progress dialog. Download opens that dialog, programs
 * the board held in FWDownloaderViewModel's static fields on a worker thread, and stores the
 * results back into those fields. It then publishes the result text and colour to
 * FWDownloaderViewModel's static properties. The close command raises ProgCloseCommandExecuted
 * before closing the dialog, which the page uses to run its Refresh.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using System.Threading.Tasks;
using System;
using System.IO;

namespace Mockingboard_FW_Selector
{
    /// <summary>
    /// Represents a MockingboardBin file data with command and download status displayer ViewModel for updating UI.
    /// </summary>
    public class FWInfoViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The underlying record; IsDownloadEnabled writes through to it.
        /// </summary>
        private readonly FWInfo _fwInfo;
        public string Column0 { get { return _fwInfo.FWCategory    ; } }
        public string Column1 { get { return _fwInfo.FWFormat; } }
        /// <summary>
        /// Version text, e.g. new Version(1, 2, 0) gives 1.2.0; the page's filter parses this text
        /// back into a Version.
        /// </summary>
        public string Column2 { get { return _fwInfo.FWVersion.ToString(); } }

        public string Description { get { return _fwInfo.FWDescription; } }
        public string Commit      { get { return _fwInfo.Commit;        } }
        public string BinFilePath { get { return _fwInfo.BinFilePath;   } }
        public string ParsingError { get { return _fwInfo.ParsingError; } }

        public string FileInfo     
        { 
            get 
            {
                // Only the file name, e.g. fw.bin for a path ending in bins/fw.bin.
                string filename = System.IO.Path.GetFileName(BinFilePath);
                string info = "Description: " + Description + "\n Commit: " + Commit + "\n File: " + filename;
                // The parser error line is added only when parsing did not report Success.
                if (ParsingError != "Success")
                {
                    info += "\nParsingError: " + ParsingError;
                }
                return info;
            }
        }

        public ICommand DownloadCommand { get; }
        public ICommand ProgCloseCommand { get; }
        private string _progStatus;
        public string ProgStatus 
        { 
            get
            {
                return _progStatus;
            }
            set
            {
                _progStatus = value;
                OnPropertyChanged("ProgStatus");
            }
        }
        private Brush _progStatusColor;
        public Brush ProgStatusColor
        {
            get
            {
                return _progStatusColor;
            }
            set
            {
                _progStatusColor = value;
                OnPropertyChanged("ProgStatusColor");
            }
        }
        private string _programInfo;
        public string ProgramInfo
        {
            get
            {
                return _programInfo;
            }
            set
            {
                _programInfo = value;
                OnPropertyChanged("ProgramInfo");
            }
        }
        private bool _isProgramCloseButtonVisible;
        public bool IsProgramCloseButtonVisible
        {
            get
            {
                return _isProgramCloseButtonVisible;
            }
            set
            {
                _isProgramCloseButtonVisible = value;
                OnPropertyChanged("IsProgramCloseButtonVisible");
            }
        }
        private double _progressValue;
        public double ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }
        private bool _isProgramProgressBarVisible;
        public bool IsProgramProgressBarVisible
        {
            get
            {
                return _isProgramProgressBarVisible;
            }
            set
            {
                _isProgramProgressBarVisible = value;
                OnPropertyChanged("IsProgramProgressBarVisible");
            }
        }
        private Visibility _detailsVisibility = Visibility.Collapsed;
        public Visibility DetailsVisibility
        {
            get
            {
                return _detailsVisibility;
            }
            set
            {
                _detailsVisibility = value;
                OnPropertyChanged("DetailsVisibility");
            }
        }

        /// <summary>
        /// Invoked by ProgClose before the dialog closes; the page subscribes when the row is
        /// selected.
        /// </summary>
        public event Action ProgCloseCommandExecuted;

        /// <summary>
        /// _fwInfo.IsDownloadEnabled to decide whether to enable download.
        /// </summary>
        public bool IsDownloadEnabled 
        { 
            get
            {
                return _fwInfo.IsDownloadEnabled;
            }
            set
            {
                // Notifies only on a real change.
                if (_fwInfo.IsDownloadEnabled != value)
                {
                    _fwInfo.IsDownloadEnabled = value;
                    OnPropertyChanged("IsDownloadEnabled");
                }
            }
        }
        /// <summary>
        /// Color Column0 control. Red for Unknown. Default, black.
        /// </summary>
        private Brush _colorColumn0;
        public Brush ColorColumn0
        {
            get
            {
                return _colorColumn0;
            }
            set
            {
                _colorColumn0 = value;
                OnPropertyChanged("ColorColumn0");
            }
        }   

        public FWInfoViewModel(FWInfo fwInfo)
        {
            _fwInfo = fwInfo;
            DownloadCommand = new AsyncRelayCommand(async parameter => { await Download(parameter); });
            ProgCloseCommand = new RelayCommand(ProgClose);

            // Unknown categories start red; the page's selection handling later switches between
            // red, white and black.
            ColorColumn0 = (_fwInfo.FWCategory == "Unknown") ? Brushes.Red : Brushes.Black;

            ProgStatus = "";
            ProgramInfo = "";
            IsProgramCloseButtonVisible = false;
            // The start state reads as in progress: bar shown, close button hidden.
            IsProgramProgressBarVisible = true;
            ProgressValue = 0;
        }

        /// <summary>
        /// Handles three cases. Enabled and parsed programs the board. Enabled but with
        /// ParsingError not Success leaves the dialog as it was and only logs. Disabled reports
        /// Fail with the parse error and shows the close button, without logging.
        /// </summary>
        private async Task Download(object parameter)
        {
            // Not awaited, so the code below fills the dialog while it is open.
            DialogHost.Show(parameter, "ProgrammingProgressBarDialog");

            if (IsDownloadEnabled)
            {
                if (ParsingError == "Success")
                {
                    // Reset before each run so a reopened dialog does not show the previous
                    // result; the status is the name Going.
                    ProgStatus = ProgramStatus.Going.ToString();
                    ProgramInfo = "Category = " + Column0 + "\nFormat = " + Column1 + "\nVersion = " + Column2 + "\nStatus = " + ProgStatus;
                    IsProgramCloseButtonVisible = false;
                    IsProgramProgressBarVisible = true;
                    ProgressValue = 0;

                    // The program call runs on the thread pool so the UI stays responsive; await
                    // resumes on the UI thread, so the property updates below notify there.
                    await Task.Run(() =>
                    {
                        // Uses the board stored by the page's last Refresh.
                        var result = FWDownloaderViewModel.caller.Program(FWDownloaderViewModel.bb, BinFilePath);
                        FWDownloaderViewModel.err = result.Item1;
                        FWDownloaderViewModel.bbEx = result.Item2;
                        FWDownloaderViewModel.programConsoleErr = result.Item3;
                    });

                    // Maps the error to text as the page's Refresh does: Success gives Pass,
                    // RTBBErr and ProgramConsoleErr append the matching ErrorString, e.g. Fail
                    // (RTBBErr) - text, and other names give Fail (name).
                    if (FWDownloaderViewModel.err.ToString() == "RTBBErr")
                    {
                        ProgStatus = "Fail (" + FWDownloaderViewModel.err.ToString() + ") - " + FWDownloaderViewModel.bbEx.ErrorString;
                    }
                    else if (FWDownloaderViewModel.err.ToString() == "ProgramConsoleErr")
                    {
                        ProgStatus = "Fail (" + FWDownloaderViewModel.err.ToString() + ") - " + FWDownloaderViewModel.programConsoleErr.ErrorString;
                    }
                    else if (FWDownloaderViewModel.err.ToString() == "Success")
                    {
                        ProgStatus = ProgramStatus.Pass.ToString();
                    }
                    else
                    {
                        ProgStatus = "Fail (" + FWDownloaderViewModel.err.ToString() + ")";
                    }

                    
                    // Chained assignment sets the row's text and the static copy the page reads.
                    FWDownloaderViewModel.ProgramInfo = ProgramInfo = "Category = " + Column0 + "\nFormat = " + Column1 + "\nVersion = " + Column2 + "\nStatus = " + ProgStatus;
                    // Only the exact text Pass gives green; setting the static colour fires its
                    // event, which recolours the page's result area.
                    FWDownloaderViewModel.ProgStatusColor = ProgStatusColor = (ProgStatus == "Pass") ? Brushes.Green : Brushes.Crimson;

                    IsProgramCloseButtonVisible = true;
                    IsProgramProgressBarVisible = false;
                    // A full bar and a visible close button mark the run as finished.
                    ProgressValue = 100;
                }

                // Written for every enabled attempt, pass or fail.
                LogInfo(Column0, Column1, Column2, ProgStatus, ParsingError);
            }
            else
            {
                ProgStatus = ProgramStatus.Fail.ToString();
                // Uses the stored parse error name; the page's static fields are left unchanged on
                // this path.
                ProgramInfo = "Due to " + ParsingError + ", the download cannot proceed.";
                IsProgramCloseButtonVisible = true;
                IsProgramProgressBarVisible = false;
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// Only the member names are used, as status text; Pass is the text Download compares to
        /// pick green.
        /// </summary>
        public enum ProgramStatus
        {
            Going = 1,
            Pass = 0,
            Fail = -1,
        }

        /// <summary>
        /// The event runs first, so the page's synchronous Refresh finishes before the dialog is
        /// closed.
        /// </summary>
        private void ProgClose(object parameter)
        {
            // Emit an event
            ProgCloseCommandExecuted?.Invoke();

            DialogHost.CloseDialogCommand.Execute(null, null);
        }

        private void LogInfo(string category, string format, string version, string status, string parsingerror)
        {
            // The message starts with a separator, e.g. , Category = X, Format = Y, Version =
            // 1.2.0, Status = Pass, Parsing = Success.
            var logMessage = ", Category = " + category + ", Format = " + format + ", Version = " + version + ", Status = " + status + ", Parsing = " + parsingerror;
            // Logged at Error level whatever the status.
            FWDownloaderViewModel.Logger.Error(logMessage);
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
