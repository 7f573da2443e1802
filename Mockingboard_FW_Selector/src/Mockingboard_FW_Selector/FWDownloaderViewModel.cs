/*
 * Drives the firmware selection page. At construction it sets up logging and parses every firmware
 * file in the bin folder into FWInfoViewModel rows. It shows only the newest version per category
 * and format until all versions or a search text are requested. Refresh asks the shared program
 * caller for the connected board and stores the board, error code and exception in static fields
 * that each row's Download later reads and overwrites. All dialogs share one DialogHost identifier
 * and get their content as the command parameter, and a finished download publishes its colour
 * through the static ProgStatusColor, whose event recolours this page's result area.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using Fenbeno.RTBBLib;
using MockingboardFWInfoParser;
using MockingboardFWInfoParser.Interfaces;
using System.Threading.Tasks;
using MockingboardFWProgramCaller.Interfaces;
using MockingboardFWProgramCaller;
using RTLogger;
using System.Reflection;
using System.Runtime.Versioning;
using MaterialDesignThemes.Wpf;
using System.Linq;

namespace Mockingboard_FW_Selector
{
    /// <summary>
    /// ViewModel hosted by Pages/FWDownloader.xaml
    /// </summary>
    public class FWDownloaderViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Used in FWInfoViewModel. For detecting download shall be enabled or not and accessing downloaded status, extra error info.
        /// Static variables shared by FWDownloaderViewModel & FWInfoViewModel
        /// </summary>
        /// 
        public static IProgramCaller caller = null;
        /// <summary>
        /// Last result of Refresh or of a row's Download; it stays HandleUninitialized until either
        /// runs.
        /// </summary>
        public static ProgramCallerErr err = ProgramCallerErr.HandleUninitialized;
        /// <summary>
        /// Set only by a row's Download; Refresh reads it when its own result is ProgramConsoleErr.
        /// </summary>
        public static ProgramConsoleError programConsoleErr = null;
        public static BridgeboardException bbEx = null;
        /// <summary>
        /// Board handle from the last Refresh; Download passes whatever is stored here, null before
        /// any Refresh.
        /// </summary>
        public static Bridgeboard bb = null;


        public ObservableCollection<FWInfoViewModel> FWInfoViewModels { get; set; }       // Represents whole row
        /// <summary>
        /// Rows the grid shows; FilterFWInfoViewModels replaces this instance rather than editing
        /// it, so bindings follow it through the property-change notification.
        /// </summary>
        public ObservableCollection<FWInfoViewModel> FilteredFWInfoViewModels { get; set; }
        public ObservableCollection<DataGridColumnInfo> Columns { get; set; }

        private int _connectStatusCode;
        /// <summary>
        /// Integer value of the last Refresh error; 0 matches ConnectionStatus.connect and means
        /// connected.
        /// </summary>
        public int ConnectStatusCode   
        { 
            get
            {
                return _connectStatusCode;
            }
            set                                                 
            {
                _connectStatusCode = value;
                OnPropertyChanged("ConnectStatusCode");
            }
        }
        private string _connectStatusMsg;
        public string ConnectStatusMsg
        {
            get
            {
                return _connectStatusMsg;
            }
            set
            {
                _connectStatusMsg = value;
                OnPropertyChanged("ConnectStatusMsg");
            }
        }
        private FWInfoViewModel _previousFWInfoViewModel; // for changing color control of "Unknown" red to black in grid as selected item is changed.
        private FWInfoViewModel _selectedFWInfoViewModel;
        public FWInfoViewModel SelectedFWInfoViewModel     
        { 
            get
            {
                return _selectedFWInfoViewModel;
            }
            set 
            { 
                // change color control of "Unknown" red to black in grid.
                if ((_previousFWInfoViewModel != null) && (_previousFWInfoViewModel.Column0 != "Unknown"))
                {
                    // The previously selected row turns black again unless its category is
                    // Unknown, which stays red.
                    _previousFWInfoViewModel.ColorColumn0 = Brushes.Black;
                }

                _selectedFWInfoViewModel = value;
                OnPropertyChanged("SelectedFWInfoViewModel");
                // SelectedFWDescription is derived from the selection, so it is notified too.
                OnPropertyChanged("SelectedFWDescription");
                
                if (_selectedFWInfoViewModel != null)
                {
                    // Removing before adding keeps a single subscription when the same row is
                    // selected again. Rows left behind keep theirs, so closing any of their
                    // progress dialogs still triggers Refresh.
                    _selectedFWInfoViewModel.ProgCloseCommandExecuted -= OnProgCloseCommandExecuted;
                    _selectedFWInfoViewModel.ProgCloseCommandExecuted += OnProgCloseCommandExecuted;
                    // While selected, Unknown rows show red and the others white.
                    _selectedFWInfoViewModel.ColorColumn0 = (_selectedFWInfoViewModel.Column0 == "Unknown") ? Brushes.Red : Brushes.White;
                }
    
                _previousFWInfoViewModel = _selectedFWInfoViewModel;
            } 
        }
        public string SelectedFWDescription 
        { 
            get
            {
                return SelectedFWInfoViewModel?.Description;
            }
        }
        private string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                OnPropertyChanged("SearchText");
                // Each change re-runs the filter over all rows.
                FilterFWInfoViewModels();
            }
        }
        
        private string _currentFW;
        public string CurrentFW
        {
            get
            {
                return _currentFW;
            }
            set
            {
                _currentFW = value;
                OnPropertyChanged("CurrentFW");
            }
        }

        private string _connStatus;
        public string ConnStatus
        {
            get
            {
                return _connStatus;
            }
            set
            {
                _connStatus = value;
                OnPropertyChanged("ConnStatus");
                OnPropertyChanged("ConnStatusColor");
            }
        }
        public Brush ConnStatusColor
        {
            get
            {
                // Light green only for the exact text Connect; any other status, including
                // Disconnect, is light pink.
                return (ConnStatus == "Connect") ? Brushes.LightGreen : Brushes.LightPink;
            }
        }
        private bool _isDisplayAllVersion;
        public bool IsDisplayAllVersion
        {
            get
            {
                return _isDisplayAllVersion;
            }
            set
            {
                _isDisplayAllVersion = value;
                OnPropertyChanged("IsDisplayAllVersion");
                FilterFWInfoViewModels();
            }
        }
        private string _currentFWInfo;
        public string CurrentFWInfo
        {
            get
            {
                return _currentFWInfo;
            }
            set
            {
                _currentFWInfo = value;
                OnPropertyChanged("CurrentFWInfo");
            }
        }
        private string _swVersion;
        public string SWVersion
        {
            get
            {
                return _swVersion;
            }
            set
            {
                _swVersion = value;
                OnPropertyChanged("SWVersion");
            }
        }
        private bool isFWInfoCommandEnabled;
        public bool IsFWInfoCommandEnabled
        {
            get
            {
                return isFWInfoCommandEnabled;
            }
            set
            {
                // Notifies only on a real change; the requery makes WPF call
                // FWInfoCommand.CanExecute, which reads this property.
                if (isFWInfoCommandEnabled != value)
                {
                    isFWInfoCommandEnabled = value;
                    OnPropertyChanged("IsFWInfoCommandEnabled");
                    FWInfoCommand?.RaiseCanExecuteChanged(); // Update all bindings
                }
            }
        }

        public IList<IFWInfo> FWList { get; set; }

        public ICommand AboutCommand { get; }
        public ICommand AboutCloseDialogCommand { get; }
        public ICommand RefreshCommand { get; }
        public ICommand CloseRefreshCommand { get; }
        public ICommand ShowMulitBoardWarningDialogCommand { get; }
        public ICommand CloseMulitBoardWarningDialogCommand { get; }
        public AsyncRelayCommand FWInfoCommand { get; }
        public ICommand CloseFWInfoDialogCommand { get; }
        public ICommand LastResultCommand { get; }
        public ICommand CloseLastResultCommand { get; }

        /// <summary>
        /// Compared with the integer of ProgramCallerErr in Refresh, where only connect (0) is
        /// tested.
        /// </summary>
        public enum ConnectionStatus
        {
            connect = 0,
            disconnect = -1,
            multiboard = -2
        }

        /// <summary>
        /// Status text of the last finished download, written by whichever row ran it.
        /// </summary>
        public static string ProgramInfo { get; set; }
        private static Brush _progStatusColor;

        public static Brush ProgStatusColor
        {
            get { return _progStatusColor; }
            set
            {
                // Compares references: shared brushes such as Brushes.Green are the same object
                // each time, so two passes in a row raise the event only once.
                if (_progStatusColor != value)
                {
                    _progStatusColor = value;
                    NotifyProgStatusColorChanged();
                }
            }
        }
        /// <summary>
        /// Static event; each constructed view model attaches UpdateResultColor to it.
        /// </summary>
        public static event Action ProgStatusColorChanged;
        private static void NotifyProgStatusColorChanged()
        {
            ProgStatusColorChanged?.Invoke();
        }
        private Brush _resultColor;
        public Brush ResultColor
        {
            get
            {
                return _resultColor;
            }
            set
            {
                if (_resultColor != value)
                {
                    _resultColor = value;
                    OnPropertyChanged("ResultColor");
                }
            }
        }

        private Brush _resultFontColor;
        public Brush ResultFontColor
        {
            get
            {
                return _resultFontColor;
            }
            set
            {
                if (_resultFontColor != value)
                {
                    _resultFontColor = value;
                    OnPropertyChanged("ResultFontColor");
                }
            }
        }

        /// <summary>
        /// Static logger, recreated on each constructor run and also used by each row's LogInfo.
        /// </summary>
        public static RTLogger.RTLogger Logger { get; private set; }

        public bool _isDataGridFocused = true;
        public bool _isButtonClicked = false;

        public FWDownloaderViewModel()
        {
            // Log folder three levels under the user's Personal special folder, which is Documents
            // on Windows.
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Fenbeno", "MockingboardFWSelector", "Log");
            Logger = new RTLogger.RTLogger("MockingboardFWSelector", LogLevel.All, LogOption.All);
            Logger.Initialize(logPath, "Log_", true);

            // Stored in the static field that every row's Download calls.
            caller = new ProgramCaller(Logger);
            var parser = new MockingboardFWInfoParser.MainParser(Logger);
            // A relative path, so it resolves against the process working directory rather than
            // the executable's folder.
            FWList = parser.ParseFolder("./MockingboardBinFolder");

            FWInfoViewModels = new ObservableCollection<FWInfoViewModel>();

            int count = FWList.Count();
            
            for (int i = 0; i < count; i++)
            {          
                var category = FWList[i].FWCategory.ToString();
                var version = FWList[i].Version;
                var format = FWList[i].Format;
                var description = FWList[i].Description;   // Nested Paramter Set
                var commit = FWList[i].Commit;             // Nested Paramter Set
                var binFilePath = FWList[i].BinFilePath;   //IBinFileParser 
                var parsingError = FWList[i].ParsingError.ToString(); //IBinfileParser 
                // Only a parse result named Success allows downloading; other rows still appear,
                // with the error in their file info.
                bool isDownloadEnabled = (parsingError == "Success") ? true : false;

                FWInfo fwInfo = new FWInfo
                {
                    FWCategory = category,
                    FWVersion = version,
                    FWFormat = format,
                    FWDescription = description,
                    Commit = commit,
                    ParsingError = parsingError,
                    BinFilePath = binFilePath,
                    IsDownloadEnabled = isDownloadEnabled
                };
                FWInfoViewModels.Add(new FWInfoViewModel(fwInfo));
            }

            // Starts as a copy of all rows; the IsDisplayAllVersion assignment below re-filters
            // it.
            FilteredFWInfoViewModels = new ObservableCollection<FWInfoViewModel>(FWInfoViewModels);
            if (FilteredFWInfoViewModels.Count > 0)
            {
                // Assigning through the property runs its colour and subscription logic for the
                // first row.
                SelectedFWInfoViewModel = FilteredFWInfoViewModels[0];
            }

            // BindingPath names the row view model's property (Column0 to Column2) that the page binds
            // each text cell to; the header text and the button column are the parts the selector acts on.
            Columns = new ObservableCollection<DataGridColumnInfo>
            {
                new DataGridColumnInfo { Header = "Category", BindingPath = "Column0" },
                new DataGridColumnInfo { Header = "Format"  , BindingPath = "Column1" },
                new DataGridColumnInfo { Header = "Version" , BindingPath = "Column2" },
                new DataGridColumnInfo { Header = ""        , BindingPath = "DownloadCommand", IsButtonColumn = true }
            };

            // Every show command displays its parameter as content in the same DialogHost, and the
            // close commands shut whatever that host is showing.
            AboutCommand = new AsyncRelayCommand(async parameter => { await About(parameter); });
            AboutCloseDialogCommand = new RelayCommand(AboutClose);
            RefreshCommand = new RelayCommand(Refresh);
            CloseRefreshCommand = new RelayCommand(CloseRefreshInfo);
            ShowMulitBoardWarningDialogCommand = new AsyncRelayCommand(async parameter => { await ShowMulitBoardWarningDialog(parameter); });
            CloseMulitBoardWarningDialogCommand = new RelayCommand(CloseMulitBoardWarningDialog);
            SWVersion = Assembly.GetExecutingAssembly().GetName().Name + " V" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Availability follows IsFWInfoCommandEnabled, read again on every requery.
            FWInfoCommand = new AsyncRelayCommand(async parameter => { await this.FWInfo(parameter); }, parameter => IsFWInfoCommandEnabled);
            CloseFWInfoDialogCommand = new RelayCommand(CloseFWInfo);
            LastResultCommand = new AsyncRelayCommand(async parameter => { await LastResult(parameter); });
            CloseLastResultCommand = new RelayCommand(CloseLastResult);

            // Goes through the setter, which runs FilterFWInfoViewModels. The grid therefore
            // starts with only the newest version of each category and format, and with no search
            // filter.
            IsDisplayAllVersion = false;
            CurrentFW = "ABCDEFGH1111111";
            CurrentFWInfo = "";

            ConnStatus = "Connect";
            // The code starts at disconnect; Refresh overwrites both the code and the status text.
            ConnectStatusCode = (int)ConnectionStatus.disconnect;
            // Set through the field, so no notification or requery is raised during construction.
            isFWInfoCommandEnabled = true;
            ConnectStatusMsg = "";

            // Opaque blue background and white text until a download result sets the colour.
            ResultColor     = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0496EC"));
            ResultFontColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            // A download in any row sets the static colour and so reaches every constructed
            // instance through this handler.
            FWDownloaderViewModel.ProgStatusColorChanged += UpdateResultColor;
        }

        private async Task About(object parameter)
        {
            await DialogHost.Show(parameter, "ProgrammingProgressBarDialog");
        }
        private void AboutClose(object parameter)
        {
            // A routed command executed with a null target acts on the element that has keyboard
            // focus, so it closes the dialog host that contains the focus.
            DialogHost.CloseDialogCommand.Execute(null, null);
        }
        private void Refresh(object parameter)
        {
            // caller.Refresh runs on the calling UI thread, and its tuple overwrites the static
            // err, bbEx and bb shared with every row; fwInfo describes the board's current
            // firmware.
            IFWInfo fwInfo = null;
            (err, bbEx, bb, fwInfo) = caller.Refresh();

            ConnectStatusCode = (int)err;
            // The enum is compared as an integer: a result whose value is 0 counts as connected.
            if (ConnectStatusCode == (int)ConnectionStatus.connect)
            {
                ConnStatus = "Connect";
                CurrentFW = fwInfo.Format;
                // For example, category X, format Y and version 1.2.0 give three lines: Category =
                // X, Format = Y, Version = 1.2.0.
                CurrentFWInfo = "Category = " + fwInfo.FWCategory.ToString() +"\nFormat = " + fwInfo.Format + "\nVersion = " + fwInfo.Version.ToString();
                IsFWInfoCommandEnabled = true;
            }
            else
            {
                ConnStatus = "Disconnect";
                CurrentFW = "";
                CurrentFWInfo = "";
                // Disabling raises a requery, so the FWInfo button greys out.
                IsFWInfoCommandEnabled = false;

                // Enum names are compared as text. The two named errors append the matching
                // exception's ErrorString, e.g. Fail (RTBBErr) - text, while others show only the
                // name, e.g. Fail (HandleUninitialized).
                if (err.ToString() == "RTBBErr")
                {
                    ConnectStatusMsg = "Fail (" + err.ToString() + ") - " + bbEx.ErrorString;
                }
                else if (err.ToString() == "ProgramConsoleErr")
                {
                    ConnectStatusMsg = "Fail (" + err.ToString() + ") - " + programConsoleErr.ErrorString;
                }
                else
                {
                    ConnectStatusMsg = "Fail (" + err.ToString() + ")";
                }

                // Not awaited: Refresh returns while the failure dialog stays open until
                // CloseRefreshCommand closes it.
                DialogHost.Show(parameter, "ProgrammingProgressBarDialog");
            }
        }

        private void OnProgCloseCommandExecuted()
        {
            // Raised by a row's close button, so each finished or rejected download is followed by
            // a fresh connection check; the parameter 0 becomes dialog content only if that check
            // fails.
            RefreshCommand.Execute(0);
        }

        private void CloseRefreshInfo(object parameter)
        {
            DialogHost.CloseDialogCommand.Execute(null, null);
        }

        private async Task ShowMulitBoardWarningDialog(object parameter)
        {
            await DialogHost.Show(parameter, "ProgrammingProgressBarDialog");
        }
        private void CloseMulitBoardWarningDialog(object parameter)
        {
            DialogHost.CloseDialogCommand.Execute(null, null);
        }
        private async Task FWInfo(object parameter)
        {
            await DialogHost.Show(parameter, "ProgrammingProgressBarDialog");
        }
        private void CloseFWInfo(object parameter)
        {
            DialogHost.CloseDialogCommand.Execute(null, null);
        }
        private async Task LastResult(object parameter)
        {
            await DialogHost.Show(parameter, "ProgrammingProgressBarDialog");
        }
        private void CloseLastResult(object parameter)
        {
            DialogHost.CloseDialogCommand.Execute(null, null);
        }

        /// <summary>
        /// Rebuilds the visible rows from all rows: first it reduces them to the newest version per
        /// category and format unless all versions are wanted, then it applies the search text.
        /// </summary>
        private void FilterFWInfoViewModels()
        {
            IEnumerable<FWInfoViewModel> filteredFWInfoViewModels;
            // Groups keep the order in which each category and format first appears among all
            // rows.
            if (!IsDisplayAllVersion)
            {
                // Groups by category and format and keeps the highest version; Version compares
                // numerically, so 1.10.0 wins over 1.2.0.
                filteredFWInfoViewModels =
                    FWInfoViewModels
                        .GroupBy(fw => new { fw.Column0, fw.Column1})// Group the FWInfoViewModel by Column0 and Column1 (not version!)
                        .Select(group =>
                            group
                                .OrderByDescending(fw => new Version(fw.Column2))// Sort the FWInfoViewModel by column2, SelectFirst by using LINQ extensions.
                                .First()
                        );
            }
            else
            {
                // All rows, in parse order.
                filteredFWInfoViewModels = FWInfoViewModels;
            }

            // Apply search filter
            if (!string.IsNullOrEmpty(SearchText))
            {
                // Case-insensitive substring match on category, format, version text or
                // description; e.g. 1.2 matches versions 1.2.0 and 11.2.3.
                filteredFWInfoViewModels = filteredFWInfoViewModels.Where(fw =>
                    fw.Column0.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    fw.Column1.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    fw.Column2.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    fw.Description.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            // The query is lazy and runs here, when the new collection copies it; the selected row
            // is left as it was even if it is filtered out.
            FilteredFWInfoViewModels = new ObservableCollection<FWInfoViewModel>(filteredFWInfoViewModels);
            OnPropertyChanged(nameof(FilteredFWInfoViewModels));
        }

        private void UpdateResultColor()
        {
            // Copies the static download colour, Green for Pass and Crimson otherwise, and keeps
            // the text white.
            ResultColor = ProgStatusColor;
            ResultFontColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
