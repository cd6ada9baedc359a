/*
 * Runs a WPF front end for a payment terminal driver: it reads configuration and transaction
 * fields from text boxes and combo boxes, passes them to an IDriver, and shows what comes back in
 * result widgets and in a colored log pane. Every long driver command takes the same path. A UI
 * method checks its BackgroundAction is not busy, calls LockUi with a transient state and starts a
 * worker with an argument object. A _DoWork handler then calls the driver off the UI thread and
 * stores either its result or the caught exception in e.Result, and a _RunWorkerCompleted handler
 * on the UI thread displays it and calls LockUi again. The window also receives driver callbacks
 * as ITransactionHandler and ILogger on driver threads, so log output is posted through the
 * dispatcher. mState remembers the last state given to LockUi, and Properties.Settings persists
 * the form fields.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using fr.lanbelio.driver;
using Microsoft.Win32;
using privoto.fields_metadata;

namespace privoto
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window, ITransactionHandler, ILogger
  {
    /// <summary>
    /// Asks whether a BackgroundAction may start another run while a previous one is still going;
    /// the window's allowParallelThreads method is the callback every action receives.
    /// </summary>
    private delegate bool AllowParallelThreads();

    /// <summary>
    /// Passed to LockUi to decide which buttons are enabled. Buttons key only on Closed, Open,
    /// PerformingTransaction, GettingCardData and PinChanging, so in any other state no command
    /// button is enabled by state, and only force-enabled controls (lock UI unchecked) stay usable.
    /// </summary>
    private enum UiDriverState
    {
      Closed, Opening, Open, PerformingTransaction, BalanceInquiry, TesttingConnection,
      GettingCardData, GiftCardReservation, ActivatingTerminal, UpdatingTerminal,
      PinChanging, TransactionCancelling, Closing,
    }

    // pre-defined delegates used in async executions
    private delegate void logDelegate(string msg, LogType logType);
    /// <summary>
    /// Used with Dispatcher.BeginInvoke so an intermediate result that arrives on a driver thread
    /// is drawn on the UI thread.
    /// </summary>
    private delegate void showIntermediateTransactionResultDelegate(IntermediateTransactionResult intermediateTransactionResult);

    /// <summary>
    /// Created in the constructor and disposed then set to null in OnClosing; every command method
    /// goes through this one instance.
    /// </summary>
    private IDriver driver;
    /// <summary>
    /// Set from a driver thread in onTransactionStarted and reset to null when a normal or check
    /// transaction completes with a TransactionResult; in the code shown it is only stored.
    /// </summary>
    private ITransactionRuntime transactionRuntime;

    // workerThread object for each command that takes some time
    private class PerformTransactionArgs
    {
      /// <summary>
      /// Worker argument for both transaction kinds; checkParams is filled only by
      /// PerformCheckTransaction and stays null for a normal transaction.
      /// </summary>
      public TransactionParams transactionParams;
      public ITransactionHandler transactionHandler;
      public CheckParams checkParams;
    }

    private class BalanceInquiryArgs
    {
      /// <summary>
      /// May be null, because it comes from getNullableStringFromTextBox, which turns an empty box
      /// or the null marker into null.
      /// </summary>
      public string accountId;
    }

    private class OpenArgs
    {
      /// <summary>
      /// Both configurations are read from the controls on the UI thread before the worker starts,
      /// so OpenDriver_DoWork never touches a control.
      /// </summary>
      public EcrConfiguration ecrConfiguration;
      public PoiConfiguration poiConfiguration;
    }

    /// <summary>
    /// Wraps a BackgroundWorker with fixed DoWork and RunWorkerCompleted handlers. In the normal
    /// case one worker is reused, and its IsBusy state blocks a second start of the same command.
    /// When the callback reports that parallel runs are allowed, isBusy reports false and each run
    /// gets a new worker wired to the same handlers, so several runs of one command can overlap.
    /// </summary>
    private class BackgroundAction
    {
      public BackgroundAction(
        DoWorkEventHandler _doWorkEventHandler,
        RunWorkerCompletedEventHandler _runWorkerCompletedEventHandler,
        AllowParallelThreads _allowParallelThreads = null)
      {
        allowParallelThreadsCb = _allowParallelThreads;
        doWorkEventHandler = _doWorkEventHandler;
        runWorkerCompletedEventHandler = _runWorkerCompletedEventHandler;
        // This default worker is built once and reused for every run while parallel runs are off.
        backgroundWorker = createBackgroundWorker();
      }

      /// <summary>
      /// In parallel mode it returns false whatever the shared worker is doing, because each run
      /// then gets a worker of its own.
      /// </summary>
      public bool isBusy()
      {
        if (allowParallelThreads())
          return false;

        return getBackgroundWorker().IsBusy;
      }

      public void runWorkerAsync()
      {
        // BackgroundWorker.RunWorkerAsync throws InvalidOperationException on a worker that is
        // already busy; callers check isBusy first to avoid that with the shared worker.
        getBackgroundWorker().RunWorkerAsync();
      }

      public void runWorkerAsync(object argument)
      {
        // The argument reaches the DoWork handler as e.Argument; each command passes its own args
        // class or a boxed int.
        getBackgroundWorker().RunWorkerAsync(argument);
      }

      private BackgroundWorker backgroundWorker;
      private DoWorkEventHandler doWorkEventHandler;
      private RunWorkerCompletedEventHandler runWorkerCompletedEventHandler;
      private AllowParallelThreads allowParallelThreadsCb;

      /// <summary>
      /// With no callback at all, parallel runs count as disabled.
      /// </summary>
      private bool allowParallelThreads()
      {
        if (allowParallelThreadsCb == null)
          return false;

        return allowParallelThreadsCb();
      }

      /// <summary>
      /// Each created worker subscribes the same two handlers, so the handlers must not depend on
      /// which worker raised them; they use only e.Argument and e.Result.
      /// </summary>
      private BackgroundWorker createBackgroundWorker()
      {
        BackgroundWorker bw = new BackgroundWorker();
        bw.DoWork += doWorkEventHandler;
        bw.RunWorkerCompleted += runWorkerCompletedEventHandler;
        return bw;
      }

      private BackgroundWorker getBackgroundWorker()
      {
        // In parallel mode a fresh worker is returned on every call and not stored, so the only
        // reference to it is held while its run is in progress.
        if (allowParallelThreadsCb())
          return createBackgroundWorker();

        // Otherwise the single shared worker is used, and isBusy reflects its state.
        return backgroundWorker;
      }
    }

    /// <summary>
    /// Called with -1 in the constructor to attach to the console of the parent process, so
    /// Console.Out lines appear in the terminal that started the window.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    static extern bool AttachConsole(int processId);

    /// <summary>
    /// One action per long command, all built in the constructor with the same allowParallelThreads
    /// callback; abort requests and getLastTransaction have none and run directly on the UI thread.
    /// </summary>
    private BackgroundAction openBackgroundAction;
    private BackgroundAction closeBackgroundAction;
    private BackgroundAction performTransactionBackgroundAction;
    private BackgroundAction performCheckTransactionBackgroundAction;
    private BackgroundAction performBalanceInquiryBackgroundAction;
    private BackgroundAction testConnectionBackgroundAction;
    private BackgroundAction gettingCardDataBackgroundAction;
    private BackgroundAction activateTerminalBackgroundAction;
    private BackgroundAction updateTerminalBackgroundAction;
    private BackgroundAction transactionCancellationBackgroundAction;
    private BackgroundAction pinChangeBackgroundAction;
    private BackgroundAction giftCardReservationBackgroundAction;

    /// <summary>
    /// Chooses the color of a log line in logUiThread; the Driver* values are produced only by the
    /// ILogger log(LogLevel, string) mapping.
    /// </summary>
    public enum LogType
    {
     Normal, Error, DriverVerbose, DriverInfo, DriverDebug, DriverWarning, DriverError
    };

    /// <summary>
    /// Last state passed to LockUi; checkbox handlers reapply it so the buttons refresh without the
    /// state changing.
    /// </summary>
    private UiDriverState mState = UiDriverState.Closed;

    /// <summary>
    /// When true the constructor attaches a console and logUiThread echoes every line, with its
    /// timestamp, to Console.Out.
    /// </summary>
    private bool logToConsole = true;
    // Auto scroll on "autoScrollLogsCheckBox" is enabled by default and corresponds to this variable.
    private bool autoScrollLogsEnabled = true;
    // the driver logs are managed by a different thread than this process thread.
    // if forceThreadSafeLog is true, we assume the log function is async and executed in the right thread.
    // As an improvement we could instead check is we are currently in the right thread and trigger the log function only when needed.
    private bool forceThreadSafeLog = true;

    /// <summary>
    /// Used in the window title, in the version lines written to the log and as the example value
    /// for the app name box.
    /// </summary>
    private static string appName = "ECR Simulator";

    /// <summary>
    /// The order matters: controls exist only after InitializeComponent, settings are loaded before
    /// the driver is created, and showVersions must follow driver creation because it asks the
    /// driver for its versions.
    /// </summary>
    public MainWindow()
    {
      // attach a console only in windows, in linux the console is already available via stdout
      if (logToConsole)
        AttachConsole(-1);

      // Every control access below needs the fields that InitializeComponent assigns.
      InitializeComponent();

      // Passing null sets the header to "Result (No current result)".
      uiSetResultGroupBoxText(null);
      // Start in Closed, where only open and the settings buttons are enabled unless lock UI is
      // unchecked.
      LockUi(UiDriverState.Closed);
      // Also copies the stored show-driver-logs and auto-scroll values into their flags.
      loadSettings();

      driver = new Driver(this);

      // getAppVersion and showVersionsInUi call the driver, so this has to come after the driver
      // is created.
      showVersions();

      // calls to driver.processTransactions() are synchronous but take some time and stay on the same thread,
      // therefore a background worker is required to allow driver.abortProcessingTransaction() to be called.
      openBackgroundAction = new BackgroundAction(this.OpenDriver_DoWork, this.OpenDriver_RunWorkerCompleted, this.allowParallelThreads);
      closeBackgroundAction = new BackgroundAction(this.CloseDriver_DoWork, this.CloseDriver_RunWorkerCompleted, this.allowParallelThreads);
      performTransactionBackgroundAction = new BackgroundAction(this.PerformTransaction_DoWork, this.PerformTransaction_RunWorkerCompleted, this.allowParallelThreads);
      performCheckTransactionBackgroundAction = new BackgroundAction(this.PerformCheckTransaction_DoWork, this.PerformCheckTransaction_RunWorkerCompleted, this.allowParallelThreads);
      performBalanceInquiryBackgroundAction = new BackgroundAction(this.PerformBalanceInquiry_DoWork, this.PerformBalanceInquiry_RunWorkerCompleted, this.allowParallelThreads);
      testConnectionBackgroundAction = new BackgroundAction(this.TestConnection_DoWork, this.TestConnection_RunWorkerCompleted, this.allowParallelThreads);
      gettingCardDataBackgroundAction = new BackgroundAction(this.GettingCardData_DoWork, this.GettingCardData_RunWorkerCompleted, this.allowParallelThreads);
      activateTerminalBackgroundAction = new BackgroundAction(this.ActivateTerminal_DoWork, this.ActivateTerminal_RunWorkerCompleted, this.allowParallelThreads);
      updateTerminalBackgroundAction = new BackgroundAction(this.UpdateTerminal_DoWork, this.UpdateTerminal_RunWorkerCompleted, this.allowParallelThreads);
      transactionCancellationBackgroundAction = new BackgroundAction(this.TransactionCancellation_DoWork, this.TransactionCancellation_RunWorkerCompleted, this.allowParallelThreads);
      pinChangeBackgroundAction = new BackgroundAction(this.pinChange_DoWork, this.PinChange_RunWorkerCompleted, this.allowParallelThreads);
      giftCardReservationBackgroundAction = new BackgroundAction(this.GiftCardReservation_DoWork, this.GiftCardReservation_RunWorkerCompleted, this.allowParallelThreads);
    }

    /// <summary>
    /// Colors result_status_TextBox from the text of the sender. Empty text or the not-applicable
    /// marker gives black; otherwise the text must parse as a Status name, for example "OK" gives
    /// green, "NOK" red, "Partial" medium orchid, and any other value black.
    /// </summary>
    void status_TextChanged(object sender, EventArgs e)
    {
      string current_text = ((TextBox)sender).Text;

      Brush foreground_color;
      if (current_text == DriverHelper.notApplicableTextMarker || current_text == "")
      {
        foreground_color = Brushes.Black;
      }
      else
      {
        Status current_status;
        // The parse is case-sensitive, so "ok" fails and throws. Enum.TryParse also accepts
        // numeric text, and a number with no named value falls to the black default.
        if (!Enum.TryParse<Status>(current_text, false, out current_status))
        {
          throw new Exception("Failed to parse Status enum from text: [" + current_text + "]");
        }

        switch (current_status)
        {
          case Status.OK:
            foreground_color = Brushes.Green;
            break;
          case Status.NOK:
            foreground_color = Brushes.Red;
            break;
          case Status.Partial:
            foreground_color = Brushes.MediumOrchid;
            break;
          default:
            foreground_color = Brushes.Black;
            break;
        }
      }

      result_status_TextBox.Foreground = foreground_color;
    }

    /// <summary>
    /// Builds the version shown in the title and the log. If the core part of the application
    /// version differs from the driver's core version, the driver core is appended in parentheses,
    /// so an application version A with a driver core B gives "A(B)".
    /// </summary>
    private string getAppVersion()
    {
      var appSoftwareVersion = Metadata.GetSoftwareVersion(Assembly.GetExecutingAssembly());
      string driverCoreVersion = driver.getCoreVersion();

      // Equal cores give the application version alone.
      if (appSoftwareVersion.FullCore != driverCoreVersion)
        return appSoftwareVersion.FullApplication + "(" + driverCoreVersion + ")";

      return appSoftwareVersion.FullApplication;
    }

    // Dispose of our driver instance when the application is closed.
    protected override void OnClosing(CancelEventArgs e)
    {
      // The base class runs first; the driver is then disposed whatever the handlers of the
      // Closing event did.
      base.OnClosing(e);

      // Auto-save is read at close time, so the current state of the checkbox decides whether the
      // form is saved.
      if (autoSaveSettingsCheckBox.IsChecked.GetValueOrDefault())
        SaveSettings();

      // driver needs to be explicitely disposed.
      try
      {
        // A failure here only reaches the console, because the window and its log pane are going
        // away.
        driver.Dispose();
      }
      catch (Exception e0)
      {
        Console.WriteLine("Error while closing the driver: "+e0);
      }
      // Clearing the field drops the disposed instance so it is not used again.
      driver = null;
    }

    /*
    * UI controls
    */

    private void openButton_Click(object sender, RoutedEventArgs e)
    {
      OpenDriver();
    }

    private void closeButton_Click(object sender, RoutedEventArgs e)
    {
      CloseDriver();
    }

    private void getLastTransactionButton_Click(object sender, RoutedEventArgs e)
    {
      // Unlike the other commands this one runs synchronously on the UI thread, with no background
      // worker and no LockUi.
      GetLastTransaction();
    }

    private void activateTerminalButton_Click(object sender, RoutedEventArgs e)
    {
      ActivateTerminal();
    }

    private void updateTerminalButton_Click(object sender, RoutedEventArgs e)
    {
      UpdateTerminal();
    }

    private void performTransactionButton_Click(object sender, RoutedEventArgs e)
    {
      PerformTransaction();
    }

    private void abortButton_Click(object sender, RoutedEventArgs e)
    {
      // Runs directly on the UI thread, because the transaction worker is blocked inside
      // processTransaction until the driver returns.
      AbortTransaction();
    }

    private void getCardDataButton_Click(object sender, RoutedEventArgs e)
    {
      GetCardData();
    }

    private void abortGettingCardDataButton_Click(object sender, RoutedEventArgs e)
    {
      AbortGettingCardData();
    }

    private void transactionCancellationButton_Click(object sender, RoutedEventArgs e)
    {
      TransactionCancellation();
    }

    private void pinChangeButton_Click(object sender, RoutedEventArgs e)
    {
      PinChange();
    }

    private void abortPinChangeButton_Click(object sender, RoutedEventArgs e)
    {
      AbortPinChange();
    }

    private void performCheckTransactionButton_Click(object sender, RoutedEventArgs e)
    {
      PerformCheckTransaction();
    }

    private void PerformGiftCardReservationButton_Click(object sender, RoutedEventArgs e)
    {
      PerformGiftCardReservation();
    }

    private void balanceInquiryButton_Click(object sender, RoutedEventArgs e)
    {
      PerformBalanceInquiry();
    }

    private void testConnectionButton_Click(object sender, RoutedEventArgs e)
    {
      TestConnection();
    }

    private void clearLogsButton_Click(object sender, RoutedEventArgs e)
    {
      clearUiLogs();
    }

    private void clearReceiptsButton_Click(object sender, RoutedEventArgs e)
    {
      ClearUiReceipts();
    }

    private void saveSettingsButton_Click(object sender, RoutedEventArgs e)
    {
      SaveSettings();
    }

    private void loadSettingsButton_Click(object sender, RoutedEventArgs e)
    {
      loadSettings();
    }

    private void clearSettingsButton_Click(object sender, RoutedEventArgs e)
    {
      clearSettings();
    }

    private void exampleSettingsButton_Click(object sender, RoutedEventArgs e)
    {
      fillExampleSettings();
    }

    private void lockUiCheckBox_changed(object sender, RoutedEventArgs e)
    {
      // Reapplying the current state turns forceEnabled on or off for every button as soon as the
      // lock UI box changes.
      LockUi(mState);
    }

    /// <summary>
    /// True only when the lock UI box is explicitly unchecked; an indeterminate (null) box gives
    /// false. LockUi treats null as unlocked, so an indeterminate box force-enables buttons but
    /// still refuses parallel runs.
    /// </summary>
    private bool allowParallelThreads()
    {
      var val = lockUiCheckBox.IsChecked;
      return val.GetValueOrDefault() == false && val.HasValue;
    }

    private void showDriverLogsCheckBox_checked(object sender, RoutedEventArgs e)
    {
      LockUi(mState);
      // Read by log(LogLevel, string), which drops every driver message while this is false.
      showDriverLogsEnabled = true;
    }

    private void showDriverLogsCheckBox_unchecked(object sender, RoutedEventArgs e)
    {
      LockUi(mState);
      showDriverLogsEnabled = false;
    }

    /// <summary>
    /// Starts false and is overwritten from the stored settings in loadSettings.
    /// </summary>
    private bool showDriverLogsEnabled = false;

    private void autoScrollLogsCheckBox_checked(object sender, RoutedEventArgs e)
    {
      autoScrollLogsEnabled = true;
      // The null check lets this run before logsTextBox is assigned; turning auto-scroll on jumps
      // to the newest line at once.
      if (logsTextBox != null)
        logsTextBox.ScrollToEnd();
    }

    private void autoScrollLogsCheckBox_unchecked(object sender, RoutedEventArgs e)
    {
      LockUi(mState);
      // With the flag off, new log lines are still added but the view is not moved to them.
      autoScrollLogsEnabled = false;
    }

    /// <summary>
    /// Maximum number of log paragraphs to keep; 0 (or less) means there is no limit.
    /// </summary>
    private int logLinesLimitCount = 0;

    private void logLinesLimitEnableCheckBox_checked(object sender, RoutedEventArgs e)
    {
      changeLogLinesLimit(true);
    }

    private void logLinesLimitEnableCheckBox_unchecked(object sender, RoutedEventArgs e)
    {
      changeLogLinesLimit(false);
    }

    /// <summary>
    /// Any edit of the count is applied at once, using the current state of the enable checkbox.
    /// </summary>
    private void logLinesLimitCountTexBox_textChanged(object sender, RoutedEventArgs e)
    {
      changeLogLinesLimit();
    }

    private void setDiagnosticOptionsButton_Click(object sender, RoutedEventArgs e)
    {
      SetDiagnosticOptions();
    }

    private void saveLogsButton_Click(object sender, RoutedEventArgs e)
    {
      // The default file name carries a timestamp, so saves do not overwrite each other by
      // default.
      SaveFileDialog saveFileDialog = new SaveFileDialog();
      saveFileDialog.Filter = "ConsoleLog file|*.log|Text file|*.txt";
      saveFileDialog.Title = "Save a ConsoleLog File";
      saveFileDialog.FileName = "ecr-simulator-" + Common.getTimeStampForFilename() + ".txt";
      // ShowDialog returns bool?, so comparing with true treats both cancel and null as no choice.
      if (saveFileDialog.ShowDialog() != true)
        return;

      // If the file name is not an empty string open it for saving.
      if (saveFileDialog.FileName == "")
        return;

      // Saves all text in logsTextBox to the file
      try
      {
        // The range spans the whole document, and DataFormats.Text saves it as plain text without
        // the colors.
        var textRange = new TextRange(logsTextBox.Document.ContentStart, logsTextBox.Document.ContentEnd);
        System.IO.FileStream fs = new System.IO.FileStream(saveFileDialog.FileName, System.IO.FileMode.Create);
        textRange.Save(fs, DataFormats.Text);
        fs.Close();
        log("Logs written to file: " + saveFileDialog.FileName);
      }
      catch (Exception exc)
      {
        // A failure to write is shown as a red error line in the log instead of being thrown.
        log(exc);
      }
    }

    private void copyLogsButton_Click(object sender, RoutedEventArgs e)
    {
      // Copies the plain text of every paragraph, with the same content a save would write.
      Clipboard.SetText(getLogsString());
      log("Logs copied to clipboard");
    }

    /// <summary>
    /// True when the rich text box holds no log content; used to enable or disable the copy and
    /// clear menu entries.
    /// </summary>
    private bool LogsEmpty
    {
      get
      {
        return Common.IsRichTextBoxEmpty(logsTextBox);
      }
    }

    /// <summary>
    /// Keeps the log context menu and the auto-scroll checkbox in step. On opening it enables copy
    /// and clear only when there is log content and copies the checkbox state onto the menu item;
    /// on closing it writes the menu item state back to the checkbox, which fires the checkbox
    /// handlers. Every menu entry must be a MenuItem, because the foreach casts each item.
    /// </summary>
    private void LogCtxMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      ContextMenu ctx_menu = sender as ContextMenu;
      if (ctx_menu.IsVisible)
      {
        foreach (MenuItem item in ctx_menu.Items)
        {
          if (item.Name == "MenuItem_CopyAllLogs")
            item.IsEnabled = !LogsEmpty;

          if (item.Name == "MenuItem_ClearAllLogs")
            item.IsEnabled = !LogsEmpty;

          if (item.Name == "MenuItem_AutoScroll")
          {
            item.IsChecked = this.autoScrollLogsCheckBox.IsChecked.GetValueOrDefault(false);
          }
        }
      }
      else
      {
        // The write-back happens only when the states differ, so closing the menu does not refire
        // the handlers needlessly.
        foreach (MenuItem item in ctx_menu.Items)
        {
          if (item.Name == "MenuItem_AutoScroll")
          {
            if (this.autoScrollLogsCheckBox.IsChecked != item.IsChecked)
            {
              this.autoScrollLogsCheckBox.IsChecked = item.IsChecked;
            }
          }
        }
      }
    }

    /// <summary>
    /// Rejects typed input that contains any character other than a digit by marking the event
    /// handled. For example "42" is accepted and "4a" or "-" is rejected, so a minus sign cannot be
    /// typed.
    /// </summary>
    private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
    {
      Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
      e.Handled = regex.IsMatch(e.Text);
    }

    /*
    * UI's commands
    */

    //   --- command key bindings for important buttons ---

    private void openButton_Command(object sender, RoutedEventArgs e)
    {
      // Keyboard commands go through the same enabled check as clicks, so a shortcut cannot run a
      // command that LockUi has disabled.
      simulateClickIfButtonIsEnabled(openButton);
    }

    private void closeButton_Command(object sender, RoutedEventArgs e)
    {
      simulateClickIfButtonIsEnabled(closeButton);
    }

    private void performTransactionButton_Command(object sender, RoutedEventArgs e)
    {
      simulateClickIfButtonIsEnabled(performTransactionButton);
    }

    private void abortButton_Command(object sender, RoutedEventArgs e)
    {
      simulateClickIfButtonIsEnabled(abortButton);
    }

    private void getCardDataButton_Command(object sender, RoutedEventArgs e)
    {
      simulateClickIfButtonIsEnabled(getCardDataButton);
    }

    private void abortGettingCardDataButton_Command(object sender, RoutedEventArgs e)
    {
      simulateClickIfButtonIsEnabled(abortGettingCardDataButton);
    }

    private void getLastTransactionButton_Command(object sender, RoutedEventArgs e)
    {
      simulateClickIfButtonIsEnabled(getLastTransactionButton);
    }

    private void activateTerminalButton_Command(object sender, RoutedEventArgs e)
    {
      simulateClickIfButtonIsEnabled(activateTerminalButton);
    }

    private void updateTerminalButton_Command(object sender, RoutedEventArgs e)
    {
      simulateClickIfButtonIsEnabled(updateTerminalButton);
    }

    private void testConnectionButton_Command(object sender, RoutedEventArgs e)
    {
      simulateClickIfButtonIsEnabled(testConnectionButton);
    }

    /// <summary>
    /// Raising Button.ClickEvent runs the same _Click handler as a mouse click.
    /// </summary>
    private void simulateClickIfButtonIsEnabled(Button button)
    {
      // A disabled button only writes a log line, so a shortcut pressed in the wrong state leaves
      // a trace in the log.
      if (!button.IsEnabled)
      {
        log("Button '" + button.Content + "' is disabled");
        return;
      }
      button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    /*
    * UI's actions
    */
    private ResultSetter GetResultSetter(bool clearAllOutputWidgets = true)
    {
      // graphical result value setter
      ResultSetter resultSetter = ResultSetter.Of(this, "result_")
        .WithPreProcessor(AllResultFields.cashierReceipt, ResultSetter.PreReceiptManipulator.Of(this))
        .WithPostProcessor(AllResultFields.cashierReceipt, ResultSetter.PostScrollToEnd)
        .WithPreProcessor(AllResultFields.customerReceipt, ResultSetter.PreReceiptManipulator.Of(this))
        .WithPostProcessor(AllResultFields.customerReceipt, ResultSetter.PostScrollToEnd)
        .WithPostProcessor("Status", ResultSetter.PostStatusManipulator)
        .WithInitializedClassMembers(nameof(LastTransactionResult.transactionResult))
        .WithInitializedClassMembers(nameof(LastTransactionResult.cancellationResult))
        .WithInitializedClassMembers(nameof(LastTransactionResult.giftCardReservationResult))
        ;

      // Builds a ResultSetter over the controls whose names start with "result_", with the receipt
      // and status processors attached. With clearAllOutputWidgets true it also resets the header
      // to "No current result" and clears every AllResultFields widget before returning; with
      // false the current header and contents are kept.
      if (clearAllOutputWidgets)
      {
        uiSetResultGroupBoxText(null);
        resultSetter.Clear<AllResultFields>();        
      }

      return resultSetter;
    }

    /// <summary>
    /// Starts opening the driver with the configuration currently in the form.
    /// </summary>
    private void OpenDriver()
    {
      // Only blocks while parallel runs are off; with lock UI unchecked a second open can start
      // alongside the first.
      if (openBackgroundAction.isBusy())
      {
        log("openBackgroundWorker busy", LogType.Error);
        return;
      }

      // While the state is Opening no command button is enabled by state.
      LockUi(UiDriverState.Opening);
      clearUiLogsIfNeeded();
      log("Opening...");

      // Both configurations are read here on the UI thread; an empty number box reads as 0.
      OpenArgs openArgs = new OpenArgs()
      {
        ecrConfiguration = GetEcrConfigurationFromUi(),
        poiConfiguration = GetPoiConfigurationFromUi(),
      };

      // The configurations are logged before the worker starts, so the log shows what was sent
      // even if the open fails.
      log(DriverHelper.getEcrConfigurationLogString(openArgs.ecrConfiguration));
      log(DriverHelper.getPoiConfigurationLogString(openArgs.poiConfiguration));

      // The next step is OpenDriver_DoWork on a worker thread.
      openBackgroundAction.runWorkerAsync(openArgs);
    }

    /// <summary>
    /// Runs driver.open on the worker thread. A driver exception is caught and stored in e.Result
    /// instead of being rethrown, so the completion handler finds it as a result and not in
    /// e.Error.
    /// </summary>
    private void OpenDriver_DoWork(object sender, DoWorkEventArgs e)
    {
      OpenArgs openArgs = e.Argument as OpenArgs;
      // With an argument that is not an OpenArgs the result stays null.
      if (openArgs == null)
        return;
      
      try
      {
        driver.open(openArgs.ecrConfiguration, openArgs.poiConfiguration);
      }
      catch (Exception x)
      {
        // Storing the exception lets the completion handler tell a failed open apart from a worker
        // error.
        e.Result = x;
      }
    }

    /// <summary>
    /// Maps the outcome of the open to the next state. A null result means success and gives Open.
    /// A stored driver exception is logged in full and gives Closed, so the open button is enabled
    /// again. Cancel, a worker error or any other result also give Open.
    /// </summary>
    private void OpenDriver_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      UiDriverState nextUiState;
      if (e.Cancelled)
      {
        log("Open canceled!", LogType.Error);
        nextUiState = UiDriverState.Open;
      }
      else if (e.Error != null)
      {
        log("Open error: " + e.Error.Message, LogType.Error);
        nextUiState = UiDriverState.Open;
      }
      else if (e.Result == null)
      {
        // A null result is the success path, because a successful OpenDriver_DoWork never sets
        // e.Result.
        log("Open");
        nextUiState = UiDriverState.Open;
      }
      else if ((e.Result as Exception) != null)
      {
        Exception ex = e.Result as Exception;
        // Going back to Closed re-enables open and the settings boxes so the user can correct them
        // and retry.
        nextUiState = UiDriverState.Closed;
        log(ex);
      }
      else
      {
        nextUiState = UiDriverState.Open;
      }

      LockUi(nextUiState);
    }

    /// <summary>
    /// Closing takes no argument; the worker just calls driver.close.
    /// </summary>
    private void CloseDriver()
    {
      if (closeBackgroundAction.isBusy())
      {
        log("closeBackgroundWorker busy", LogType.Error);
        return;
      }

      // Closing enables no button by state, so the window waits for the completion handler.
      LockUi(UiDriverState.Closing);
      clearUiLogsIfNeeded();
      log("Closing...");
      closeBackgroundAction.runWorkerAsync();
    }

    /// <summary>
    /// As with open, a driver exception is stored in e.Result and becomes the result seen by the
    /// completion handler.
    /// </summary>
    private void CloseDriver_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        driver.close();
      }
      catch (Exception x)
      {
        e.Result = x;
      }
    }

    /// <summary>
    /// On cancel or worker error the method returns before LockUi, so the state stays Closing. A
    /// driver exception stored as the result is logged, and the state still moves to Closed.
    /// </summary>
    private void CloseDriver_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        log("Close canceled!", LogType.Error);
        return;
      }
      else if (e.Error != null)
      {
        log("Close error: " + e.Error.Message, LogType.Error);
        return;
      }
      else if (e.Result == null)
      {
        // A null result is the normal case after driver.close returned without throwing.
        log("Closed");
      }
      else if ((e.Result as Exception) != null)
      {
        Exception ex = e.Result as Exception;
        log(ex);
      }

      // Closed enables open and the settings boxes again.
      LockUi(UiDriverState.Closed);
    }

    /// <summary>
    /// Sends the abort request synchronously from the UI thread while the transaction worker is
    /// still inside processTransaction. The outcome of the transaction still arrives later through
    /// PerformTransaction_RunWorkerCompleted. onDualProcessing also calls this when its dialog is
    /// not approved.
    /// </summary>
    private void AbortTransaction()
    {
      log("Sending a transaction abort request...");
      try
      {
        // Exceptions from the driver are logged and not rethrown, so an abort sent at the wrong
        // moment only produces a red log line.
        driver.abortProcessingTransaction();
        log("Transaction abort request successfully sent");

      }
      catch (Exception x)
      {
        log(x);
      }
    }

    /// <summary>
    /// Reads card data in the background; the abort button for it is enabled only while the state
    /// is GettingCardData.
    /// </summary>
    private void GetCardData()
    {
      // As with the other commands, this blocks only while parallel runs are off.
      if (gettingCardDataBackgroundAction.isBusy())
      {
        log("gettingCardDataBackgroundWorker busy", LogType.Error);
        return;
      }

      LockUi(UiDriverState.GettingCardData);
      // All result fields are cleared first so the card data is not shown next to an older result.
      GetResultSetter().Clear<AllResultFields>();
      clearUiLogsIfNeeded();
      log("Getting Card Data...");

      gettingCardDataBackgroundAction.runWorkerAsync();
    }

    /// <summary>
    /// The driver result or the exception it threw ends up in e.Result; the completion handler
    /// tells them apart by type.
    /// </summary>
    private void GettingCardData_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        e.Result = driver.getCardData();
      }
      catch (Exception x)
      {
        e.Result = x;
      }
    }

    /// <summary>
    /// A CardData result is logged and displayed, a stored exception is logged, and both paths
    /// return to Open. Cancel and worker error return early and leave the state as GettingCardData.
    /// </summary>
    private void GettingCardData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        log("Getting card data canceled!", LogType.Error);
        return;
      }
      else if (e.Error != null)
      {
        log("Getting card data background worker error: " + e.Error.Message, LogType.Error);
        return;
      }
      else if (e.Result is CardData)
      {
        // The is-check above makes this as-cast non-null.
        CardData cardData = e.Result as CardData;
        log("Getting card data finished");
        ShowCardData(cardData);
      }
      else if (e.Result is Exception)
      {
        Exception ex = e.Result as Exception;
        log(ex);
      }

      // Any other result type, including null, falls through and just returns the UI to Open.
      LockUi(UiDriverState.Open);
    }

    /// <summary>
    /// Like AbortTransaction, this runs on the UI thread while the card data worker waits in
    /// getCardData.
    /// </summary>
    private void AbortGettingCardData()
    {
      log("Aborting getting card data...");
      try
      {
        // get card data can be aborted by sending an abort request
        driver.abortGettingCardData();
        log("Aborted getting card data");
      }
      catch (Exception x)
      {
        log(x);
      }
    }

    /// <summary>
    /// Cancels an earlier transaction, using the transaction ids, amount and currency in the form
    /// plus optional check parameters.
    /// </summary>
    private void TransactionCancellation()
    {
      if (transactionCancellationBackgroundAction.isBusy())
      {
        log("transactionCancellationBackgroundAction busy", LogType.Error);
        return;
      }

      // TransactionCancelling enables no command button by state.
      LockUi(UiDriverState.TransactionCancelling);
      GetResultSetter().Clear<AllResultFields>();
      clearUiLogsIfNeeded();
      ClearUiReceiptsIfNeeded();
      log("Cancelling transaction...");

      // The parameters are built and logged on the UI thread before the worker starts.
      CancellationParams cancellationsParams = GetCancellationParamsFromUi();
      log(DriverHelper.getCancellationParamsLogString(cancellationsParams));

      // The next step is TransactionCancellation_DoWork.
      transactionCancellationBackgroundAction.runWorkerAsync(cancellationsParams);
    }

    /// <summary>
    /// The argument is cast with as, so a wrong type reaches the driver as null; any exception
    /// becomes the result.
    /// </summary>
    private void TransactionCancellation_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        CancellationParams cancellationParams = e.Argument as CancellationParams;
        // The CancellationResult or the exception caught below is what the completion handler
        // receives.
        e.Result = driver.transactionCancellation(cancellationParams);
      }
      catch (Exception x)
      {
        e.Result = x;
      }
    }

    /// <summary>
    /// A CancellationResult is shown through ShowCancellationResult, which replaces any earlier
    /// result; an exception is logged. Both paths return to Open.
    /// </summary>
    private void TransactionCancellation_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        log("Cancelling transaction canceled!", LogType.Error);
        return;
      }
      else if (e.Error != null)
      {
        log("Cancelling transaction background worker error: " + e.Error.Message, LogType.Error);
        return;
      }
      else if (e.Result is CancellationResult)
      {
        // The is-check above makes this as-cast non-null.
        CancellationResult cancellationResult = e.Result as CancellationResult;
        log("Cancelling transaction finished");
        ShowCancellationResult(cancellationResult);
      }
      else if (e.Result is Exception)
      {
        Exception ex = e.Result as Exception;
        log(ex);
      }

      // Cancel and worker error returned earlier, so only the result and exception paths reach
      // this line.
      LockUi(UiDriverState.Open);
    }

    /// <summary>
    /// Starts a PIN change; the abort button for it is enabled only while the state is PinChanging.
    /// </summary>
    private void PinChange()
    {
      if (pinChangeBackgroundAction.isBusy())
      {
        log("pinChangeBackgroundAction busy", LogType.Error);
        return;
      }

      // PinChanging keeps abortPinChangeButton enabled while the worker runs.
      LockUi(UiDriverState.PinChanging);
      GetResultSetter().Clear<AllResultFields>();
      clearUiLogsIfNeeded();
      log("Pin change...");

      // No argument is needed; the driver call takes none.
      pinChangeBackgroundAction.runWorkerAsync();
    }

    /// <summary>
    /// driver.pinChange blocks on the worker thread until it finishes or abortPinChange is called
    /// from the UI thread.
    /// </summary>
    private void pinChange_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        e.Result = driver.pinChange();
      }
      catch (Exception x)
      {
        e.Result = x;
      }
    }

    /// <summary>
    /// A PinChangeResult is logged and shown without clearing other widgets; an exception is
    /// logged. Both return to Open, while cancel and worker error return early.
    /// </summary>
    private void PinChange_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        log("Pin change canceled!", LogType.Error);
        return;
      }
      else if (e.Error != null)
      {
        log("Pin change background worker error: " + e.Error.Message, LogType.Error);
        return;
      }
      else if (e.Result is PinChangeResult)
      {
        // The is-check above makes this as-cast non-null.
        PinChangeResult pinChangeResult = e.Result as PinChangeResult;
        log("Pin change finished");
        ShowPinChangeResult(pinChangeResult);
      }
      else if (e.Result is Exception)
      {
        Exception ex = e.Result as Exception;
        log(ex);
      }

      LockUi(UiDriverState.Open);
    }

    /// <summary>
    /// Runs on the UI thread while the PIN change worker waits in the driver.
    /// </summary>
    private void AbortPinChange()
    {
      log("Aborting Pin change...");
      try
      {
        // PinChange can be aborted by sending an abort request
        driver.abortPinChange();
        log("Aborted Pin change");
      }
      catch (Exception x)
      {
        log(x);
      }
    }

    /// <summary>
    /// Reserves an amount on gift cards with the ids and product type read from the form.
    /// </summary>
    private void PerformGiftCardReservation()
    {
      if (giftCardReservationBackgroundAction.isBusy())
      {
        log("giftCardReservationBackgroundAction busy", LogType.Error);
        return;
      }

      LockUi(UiDriverState.GiftCardReservation);
      GetResultSetter().Clear<AllResultFields>();
      clearUiLogsIfNeeded();
      ClearUiReceiptsIfNeeded();
      log("Performing gift card reservation...");

      // Unlike the other commands, the parameters are not written to the log before the worker
      // starts.
      GiftCardReservationParams reservationParams = GetGiftCardReservationParamsFromUi();
      giftCardReservationBackgroundAction.runWorkerAsync(reservationParams);
    }

    /// <summary>
    /// Runs the reservation on the worker thread; a driver exception becomes the result.
    /// </summary>
    private void GiftCardReservation_DoWork(object sender, DoWorkEventArgs e)
    {
      GiftCardReservationParams reservationParams = e.Argument as GiftCardReservationParams;
      // With an argument of another type e.Result stays null, and the completion handler then just
      // returns to Open.
      if (reservationParams != null)
      {
        try
        {
          e.Result = driver.giftCardReservation(reservationParams);
        }
        catch (Exception x)
        {
          e.Result = x;
        }
      }
    }

    /// <summary>
    /// A GiftCardReservationResult is displayed and its status logged; an exception is logged.
    /// Cancel and worker error return before LockUi.
    /// </summary>
    private void GiftCardReservation_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        log("giftCardReservation canceled!", LogType.Error);
        return;
      }
      else if (e.Error != null)
      {
        log("giftCardReservation background worker error: " + e.Error.Message, LogType.Error);
        return;
      }
      else if (e.Result is GiftCardReservationResult)
      {
        GiftCardReservationResult reservationResult = e.Result as GiftCardReservationResult;
        // GetResultSetter() with its default clears every field and resets the header to "No
        // current result" before the reservation fields are set, so the header does not name the
        // result.
        GetResultSetter().SetResultObject(reservationResult);
        log("Gift card reservation performed: " + reservationResult.status.ToString());
      }
      else if (e.Result is Exception)
      {
        Exception ex = e.Result as Exception;
        log(ex);
      }

      LockUi(UiDriverState.Open);
    }

    /// <summary>
    /// Activates the terminal with the timeout taken from timeoutTextBox.
    /// </summary>
    private void ActivateTerminal()
    {
      if (activateTerminalBackgroundAction.isBusy())
      {
        log("activateTerminalBackgroundWorker busy", LogType.Error);
        return;
      }

      LockUi(UiDriverState.ActivatingTerminal);
      clearUiLogsIfNeeded();
      log("Activating terminal...");

      // An empty box gives 0; text that is not a number throws FormatException here, on the UI
      // thread.
      int timeout = getIntEditBox(timeoutTextBox);

      // The int is boxed as the worker argument and unboxed in ActivateTerminal_DoWork.
      activateTerminalBackgroundAction.runWorkerAsync(timeout);
    }

    /// <summary>
    /// The cast needs the argument to be a boxed int; it sits inside the try, so an
    /// InvalidCastException would also become the result.
    /// </summary>
    private void ActivateTerminal_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        // The TerminalActivationResult or the exception goes to the completion handler through
        // e.Result.
        e.Result = driver.activateTerminal((int) e.Argument);
      }
      catch (Exception x)
      {
        e.Result = x;
      }
    }

    /// <summary>
    /// Activation results are shown only in the log, not in the result widgets; every path except
    /// cancel and worker error returns to Open.
    /// </summary>
    private void ActivateTerminal_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        log("Activate terminal canceled!", LogType.Error);
        return;
      }
      else if (e.Error != null)
      {
        log("Activate terminal background worker error: " + e.Error.Message, LogType.Error);
        return;
      }
      else if (e.Result is TerminalActivationResult)
      {
        // The is-check above makes this as-cast non-null.
        TerminalActivationResult activationResult = e.Result as TerminalActivationResult;
        log("Terminal activated");
        showTerminalActivationResultInLogs(activationResult);
      }
      else if (e.Result is Exception)
      {
        Exception ex = e.Result as Exception;
        log(ex);
      }

      LockUi(UiDriverState.Open);
    }

    /// <summary>
    /// Updates the terminal with the same timeout box as activation.
    /// </summary>
    private void UpdateTerminal()
    {
      if (updateTerminalBackgroundAction.isBusy())
      {
        log("updateTerminalBackgroundWorker busy", LogType.Error);
        return;
      }

      LockUi(UiDriverState.ActivatingTerminal);
      clearUiLogsIfNeeded();
      log("Updating terminal...");

      // Empty gives 0, as for activation.
      int timeout = getIntEditBox(timeoutTextBox);

      updateTerminalBackgroundAction.runWorkerAsync(timeout);
    }

    /// <summary>
    /// Same shape as ActivateTerminal_DoWork: unbox the timeout, call the driver, store the result
    /// or the exception.
    /// </summary>
    private void UpdateTerminal_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        e.Result = driver.updateTerminal((int)e.Argument);
      }
      catch (Exception x)
      {
        e.Result = x;
      }
    }

    /// <summary>
    /// Update results, like activation results, go only to the log.
    /// </summary>
    private void UpdateTerminal_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        log("Update terminal canceled!", LogType.Error);
        return;
      }
      else if (e.Error != null)
      {
        log("Update terminal background worker error: " + e.Error.Message, LogType.Error);
        return;
      }
      else if (e.Result is TerminalUpdateResult)
      {
        TerminalUpdateResult updateResult = e.Result as TerminalUpdateResult;
        log("Terminal updated");
        showTerminalUpdateResultInLogs(updateResult);
      }
      else if (e.Result is Exception)
      {
        Exception ex = e.Result as Exception;
        log(ex);
      }

      LockUi(UiDriverState.Open);
    }

    /// <summary>
    /// Runs entirely on the UI thread: the window does not respond until driver.getLastTransaction
    /// returns, and the state is never changed here.
    /// </summary>
    private void GetLastTransaction()
    {
      try
      {
        // The default setter clears every result field and the header before the call, so a
        // failure leaves the result area empty.
        GetResultSetter().Clear<AllResultFields>();
        clearUiLogsIfNeeded();
        ClearUiReceiptsIfNeeded();
        log("Getting last transaction...");
        // Any exception from the driver or from the display below is logged by the catch.
        LastTransactionResult lastTransactionResult = driver.getLastTransaction();
        log("Got last transaction");
        ShowLastTransactionResult(lastTransactionResult);

      }
      catch (Exception x)
      {
        log(x);
      }
    }

    /// <summary>
    /// Starts a normal transaction with the parameters in the form; while the state is
    /// PerformingTransaction the abort button is enabled.
    /// </summary>
    private void PerformTransaction()
    {
      if (performTransactionBackgroundAction.isBusy())
      {
        log("performTransactionBackgroundWorker busy", LogType.Error);
        return;
      }

      LockUi(UiDriverState.PerformingTransaction);
      // Passing false clears the fields but keeps the current header until the first result
      // arrives.
      GetResultSetter(false).Clear<AllResultFields>();
      clearUiLogsIfNeeded();
      ClearUiReceiptsIfNeeded();
      log("Performing transaction...");

      // Handing over this window as the handler routes onTransactionStarted, onTransactionStatus
      // and onDualProcessing to it, on driver threads.
      PerformTransactionArgs performTransactionArgs = new PerformTransactionArgs() { 
        transactionParams = GetTransactionParamsFromUi(),
        transactionHandler = this,
      };

      log(DriverHelper.getTransactionParamsLogString(performTransactionArgs.transactionParams));

      // The next step is PerformTransaction_DoWork, which blocks until the driver finishes or the
      // transaction is aborted.
      performTransactionBackgroundAction.runWorkerAsync(performTransactionArgs);
    }

    /// <summary>
    /// processTransaction is synchronous; during the call the driver invokes the
    /// ITransactionHandler methods below from its own threads.
    /// </summary>
    private void PerformTransaction_DoWork(object sender, DoWorkEventArgs e)
    {
      PerformTransactionArgs performTransactionArgs = e.Argument as PerformTransactionArgs;
      if (performTransactionArgs == null)
        return;

      try
      {
        // The TransactionResult or the exception is passed to the completion handler through
        // e.Result.
        e.Result = driver.processTransaction(performTransactionArgs.transactionParams, performTransactionArgs.transactionHandler);
      }
      catch (Exception x)
      {
        e.Result = x;
      }
    }

    /// <summary>
    /// A TransactionResult is shown, the stored runtime is dropped and the status logged; an
    /// exception is logged. Both return to Open, while cancel and worker error return early and
    /// leave PerformingTransaction.
    /// </summary>
    private void PerformTransaction_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        log("performTransaction canceled!", LogType.Error);
        return;
      }
      else if (e.Error != null)
      {
        log("performTransaction background worker error: " + e.Error.Message, LogType.Error);
        return;
      }
      else if (e.Result is TransactionResult)
      {
        TransactionResult transactionResult = e.Result as TransactionResult;
        ShowTransactionResult(transactionResult);

        // The runtime received in onTransactionStarted belongs to the finished transaction, so it
        // is dropped here.
        transactionRuntime = null;

        log("Transaction performed: " + transactionResult.status.ToString());
      }
      else if (e.Result is Exception)
      {
        Exception ex = e.Result as Exception;
        log(ex);
      }

      LockUi(UiDriverState.Open);
    }

    /// <summary>
    /// Runs a check transaction with the transaction fields plus the check track and code boxes; it
    /// shares the PerformingTransaction state, so the abort button is enabled while it runs.
    /// </summary>
    private void PerformCheckTransaction()
    {
      if (performCheckTransactionBackgroundAction.isBusy())
      {
        log("performCheckTransactionBackgroundWorker busy", LogType.Error);
        return;
      }

      // The same state as a normal transaction keeps abortButton usable.
      LockUi(UiDriverState.PerformingTransaction);
      GetResultSetter().Clear<AllResultFields>();
      clearUiLogsIfNeeded();
      ClearUiReceiptsIfNeeded();
      log("Performing check transaction...");

      // A PerformTransactionArgs is reused here, with checkParams filled as well.
      var args = new PerformTransactionArgs();
      args.transactionParams = GetTransactionParamsFromUi();
      args.transactionHandler = this;
      args.checkParams = new CheckParams();
      // The raw text is used, so empty boxes give empty strings and not null, unlike the fields
      // read through getNullableStringFromTextBox.
      args.checkParams.checkTrack = checkTrackTextBox.Text;
      args.checkParams.rlmcCode = checkRlmcCodeTextBox.Text;

      log(DriverHelper.getTransactionParamsLogString(args.transactionParams));
      log(DriverHelper.getCheckParamsLogString(args.checkParams));

      performCheckTransactionBackgroundAction.runWorkerAsync(args);
    }

    /// <summary>
    /// Calls processCheckTransaction with the transaction and check parameters only.
    /// </summary>
    private void PerformCheckTransaction_DoWork(object sender, DoWorkEventArgs e)
    {
      PerformTransactionArgs performTransactionArgs = e.Argument as PerformTransactionArgs;
      if (performTransactionArgs == null)
        return;

      try
      {
        // The result or the caught exception goes to the completion handler through e.Result.
        e.Result = driver.processCheckTransaction(performTransactionArgs.transactionParams, performTransactionArgs.checkParams);
      }
      catch (Exception x)
      {
        e.Result = x;
      }
    }

    /// <summary>
    /// Handles the result exactly as PerformTransaction_RunWorkerCompleted does, only with a
    /// different log text.
    /// </summary>
    private void PerformCheckTransaction_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        log("performCheckTransaction canceled!", LogType.Error);
        return;
      }
      else if (e.Error != null)
      {
        log("performCheckTransaction background worker error: " + e.Error.Message, LogType.Error);
        return;
      }
      else if (e.Result is TransactionResult)
      {
        TransactionResult transactionResult = e.Result as TransactionResult;
        ShowTransactionResult(transactionResult);

        // Drops any runtime stored by onTransactionStarted, as after a normal transaction.
        transactionRuntime = null;

        log("Check Transaction performed: " + transactionResult.status.ToString());
      }
      else if (e.Result is Exception)
      {
        Exception ex = e.Result as Exception;
        log(ex);
      }

      LockUi(UiDriverState.Open);
    }

    /// <summary>
    /// Asks for the balance of the account id in accountIdTextBox.
    /// </summary>
    private void PerformBalanceInquiry()
    {
      if (performBalanceInquiryBackgroundAction.isBusy())
      {
        log("performBalanceInquiryBackgroundAction busy", LogType.Error);
        return;
      }

      LockUi(UiDriverState.BalanceInquiry);
      GetResultSetter().Clear<AllResultFields>();
      clearUiLogsIfNeeded();
      ClearUiReceiptsIfNeeded();
      log("Performing balance inquiry...");

      BalanceInquiryArgs args = new BalanceInquiryArgs();
      // An empty box, or the null marker when allowed, gives a null account id.
      args.accountId = getNullableStringFromTextBox(accountIdTextBox);

      // String concatenation turns null into nothing, so a null id logs as "accountId: ".
      log("accountId: " + args.accountId);

      performBalanceInquiryBackgroundAction.runWorkerAsync(args);
    }

    /// <summary>
    /// An argument of another type leaves e.Result null, which the completion handler skips before
    /// returning to Open.
    /// </summary>
    private void PerformBalanceInquiry_DoWork(object sender, DoWorkEventArgs e)
    {
      // access the passed in argument
      BalanceInquiryArgs performBalanceInquiryArgs = e.Argument as BalanceInquiryArgs;
      if (performBalanceInquiryArgs != null)
      {
        try
        {
          e.Result = driver.balanceInquiry(performBalanceInquiryArgs.accountId);
        }
        catch (Exception x)
        {
          e.Result = x;
        }
      }
    }

    /// <summary>
    /// A BalanceInquiryResult is displayed and its status logged; an exception is logged. Cancel
    /// and worker error return before LockUi.
    /// </summary>
    private void PerformBalanceInquiry_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        log("performBalanceInquiry canceled!", LogType.Error);
        return;
      }
      else if (e.Error != null)
      {
        log("performBalanceInquiry background worker error: " + e.Error.Message, LogType.Error);
        return;
      }
      else if (e.Result is BalanceInquiryResult)
      {
        BalanceInquiryResult balanceInquiryResult = e.Result as BalanceInquiryResult;
        // This fills the fields without changing the result header.
        ShowBalanceInquiryResult(balanceInquiryResult);

        log("Balance Inquiry performed: " + balanceInquiryResult.status.ToString());

      }
      else if (e.Result is Exception)
      {
        Exception ex = e.Result as Exception;
        log(ex);
      }

      LockUi(UiDriverState.Open);
    }

    /// <summary>
    /// Checks the connection to the terminal; unlike the other commands it neither clears the logs
    /// nor touches the result widgets.
    /// </summary>
    private void TestConnection()
    {
      if (testConnectionBackgroundAction.isBusy())
      {
        log("testConnectionBackgroundWorker busy", LogType.Error);
        return;
      }

      // The log line is written before the state changes, the reverse of the other commands.
      log("Testing connection...");
      LockUi(UiDriverState.TesttingConnection);

      // No argument is needed; driver.testConnection takes none.
      testConnectionBackgroundAction.runWorkerAsync();
    }

    /// <summary>
    /// The TerminalStatus or the exception goes to the completion handler through e.Result.
    /// </summary>
    private void TestConnection_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        e.Result = driver.testConnection();
      }
      catch (Exception x)
      {
        e.Result = x;
      }
    }

    /// <summary>
    /// The status is logged and shown in its own widgets; every path except cancel and worker error
    /// returns to Open.
    /// </summary>
    private void TestConnection_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Cancelled)
      {
        log("Test connection canceled!", LogType.Error);
        return;
      }
      else if (e.Error != null)
      {
        log("Test connection background worker error: " + e.Error.Message, LogType.Error);
        return;
      }
      else if (e.Result is TerminalStatus)
      {
        TerminalStatus testConnectionStatus = e.Result as TerminalStatus;
        log("Connection tested: " + testConnectionStatus.generalStatus.ToString());
        // ShowTestConnectionStatus writes to the controls prefixed "test_connection_result_", so
        // the main result area is left as it was.
        ShowTestConnectionStatus(testConnectionStatus);
      }
      else if (e.Result is Exception)
      {
        Exception ex = e.Result as Exception;
        log(ex);
      }

      LockUi(UiDriverState.Open);
    }

    /// <summary>
    /// Passes the diagnostic option text to the driver synchronously on the UI thread.
    /// </summary>
    private void SetDiagnosticOptions()
    {
      // The raw text is used, so an empty box sends an empty string and not null.
      String options = diagnosticOptionTextBox.Text;
      log("Setting diagnostic options: " + DriverHelper.getNullableLogStringText(options));
      try
      {
        // Driver exceptions are logged and not rethrown.
        this.driver.setDiagnosticOptions(options);
        log("Finished setting diagnostic options");
      }
      catch (Exception x)
      {
        log(x);
      }
    }

    /*
    * implement interface ITransactionHandler
    */
    public void onTransactionStarted(ITransactionRuntime runtime)
    {
      // Called on a driver thread, so it logs through the dispatcher instead of touching the log
      // box directly.
      logThreadSafe("Received onTransactionStarted");
      // Kept until the transaction completes; the completion handlers reset it to null.
      transactionRuntime = runtime;
    }

    public void onTransactionStatus(TransactionStatus status)
    {
      // Only logged; the state and the result widgets are unchanged.
      logThreadSafe("Received onTransactionStatus: " + status.ToString());
    }

    public void onDualProcessing(IntermediateTransactionResult intermediateTransactionResult,
                                MutableDualTransactionParams mutableDualTransactionParams)
    {
      // Called on a driver thread during a dual-mode transaction. It logs the intermediate result
      // and the editable parameters, posts the intermediate result to the UI without waiting, then
      // blocks on Dispatcher.Invoke while a modal dialog lets the user change the amount and
      // merchant option. Once the dialog is approved the changes are written back into
      // mutableDualTransactionParams before this method returns to the driver; otherwise an abort
      // request is sent.
      StringBuilder logStringBuilder = new StringBuilder();
      logStringBuilder.Append("Received onDualProcessing with parameters:");
      logStringBuilder.Append(DriverHelper.NewLine);
      DriverHelper.setIntermediateTransactionResultLogStringBuilder(logStringBuilder, intermediateTransactionResult);
      DriverHelper.setMutableDualTransactionParamsLogStringBuilder(logStringBuilder, mutableDualTransactionParams);
      logThreadSafe(logStringBuilder.ToString());

      // BeginInvoke returns at once, so drawing the intermediate result does not hold up the
      // driver thread.
      showIntermediateTransactionResultInUiThreadSafe(intermediateTransactionResult);

      // Invoke runs the dialog on the UI thread and makes the driver thread wait until it closes.
      this.Dispatcher.Invoke(() => // thread-safe UI interaction
      {
        // The dialog starts from the values proposed by the driver.
        MutableDualTransactionWindow window = new MutableDualTransactionWindow(mutableDualTransactionParams.amount,
                                                                              mutableDualTransactionParams.merchantOption);
        // ShowDialog returns bool?; only an explicit true counts as approval, so closing the
        // window takes the abort branch.
        if (window.ShowDialog().GetValueOrDefault() == true)
        {
          // record UI choices into the 'mutableDualTransactionParams' object
          mutableDualTransactionParams.amount = window.amount;
          // Both values are written back whatever the user changed, even when they are unchanged.
          mutableDualTransactionParams.merchantOption = window.merchantOption;
          StringBuilder logStringBuilderInvoke = new StringBuilder();
          logStringBuilderInvoke.Append("Modificated values:");
          logStringBuilderInvoke.Append(DriverHelper.NewLine);
          DriverHelper.setMutableDualTransactionParamsLogStringBuilder(logStringBuilderInvoke, mutableDualTransactionParams);
          log(logStringBuilderInvoke.ToString());
        }
        else
        {
          // UI window was closed instead of approving
          // abort transaction
          try
          {
            // The abort is sent from the UI thread while the driver thread still waits in this
            // callback.
            this.AbortTransaction();
          }
          catch (Exception x)
          {
            log(x);
          }
        }
      }); // end thread-safe UI interaction      
    }

    /*
    * implement interface ILogger
    */

    public void log(LogLevel logLevel, String message)
    {
      // Maps a driver log level to a color and a one-letter tag and posts the line to the UI
      // thread. All driver lines are dropped while show driver logs is off. For example a Warning
      // "x" becomes "DRIVER [W]: x" in dark red.
      if (showDriverLogsEnabled)
      {
        LogType logType;
        String logLevelString;
        // The default branch covers LogLevel.Error and any value not listed, all tagged "E".
        switch (logLevel)
        {
          case LogLevel.Verbose:
            logType = LogType.DriverVerbose;
            logLevelString = "V";
            break;
          case LogLevel.Debug:
            logType = LogType.DriverDebug;
            logLevelString = "D";
            break;
          case LogLevel.Info:
            logType = LogType.DriverInfo;
            logLevelString = "I";
            break;
          case LogLevel.Warning:
            logType = LogType.DriverWarning;
            logLevelString = "W";
            break;
          default:
            logType = LogType.DriverError;
            logLevelString = "E";
            break;
        }

        // Driver log calls come from driver threads, so the line always goes through
        // logThreadSafe.
        logThreadSafe("DRIVER [" + logLevelString + "]: " + message, logType);
      }
    }

    /// <summary>
    /// Exception.ToString includes the type, the message and the stack trace, so log lines for
    /// exceptions span several lines.
    /// </summary>
    private static string ConvertExceptionToLogMsg(Exception e)
    {
      return "Caught exception: " + e.ToString();
    }

    public void log(StringBuilder stringBuilder, LogType logType = LogType.Normal)
    {
      log(stringBuilder.ToString(), logType);
    }

    /// <summary>
    /// Entry point for the window's own log lines. With forceThreadSafeLog set, each line is queued
    /// with BeginInvoke, so a line logged from the UI thread appears only after the current handler
    /// returns, though lines keep their relative order.
    /// </summary>
    public void log(String msg, LogType logType = LogType.Normal)
    {
      // The UI-thread path writes to the log box at once and must only run on the UI thread.
      if (forceThreadSafeLog)
        logThreadSafe(msg, logType);
      else
        logUiThread(msg, logType);
    }

    public void logUiThread(StringBuilder stringBuilder, LogType logType = LogType.Normal)
    {
      logUiThread(stringBuilder.ToString(), logType);
    }

    /// <summary>
    /// Must run on the UI thread because it changes logsTextBox. Each entry becomes one Paragraph
    /// with a bold timestamp run and a normal message run in the same color, and the log is then
    /// trimmed and scrolled.
    /// </summary>
    public void logUiThread(String msg, LogType logType = LogType.Normal)
    {
      // Console and pane get the same timestamp, so their lines can be matched.
      string timeStamp = Common.getTimeStamp();

      // Log to Console as well
      if (logToConsole)
      {
        string consoleMessage = timeStamp + " " + msg;
        Console.Out.WriteLine(consoleMessage);
      }

      // Normal and any value not listed get black.
      Brush logBrush;
      switch (logType)
      {
        case LogType.Error:
          logBrush = Brushes.Red;
          break;
        case LogType.DriverVerbose:
          logBrush = Brushes.MediumSlateBlue;
          break;
        case LogType.DriverInfo:
          logBrush = Brushes.DarkBlue;
          break;
        case LogType.DriverDebug:
          logBrush = Brushes.Blue;
          break;
        case LogType.DriverWarning:
          logBrush = Brushes.DarkRed;
          break;
        case LogType.DriverError:
          logBrush = Brushes.DeepPink;
          break;
        case LogType.Normal:
        default:
          logBrush = Brushes.Black;
          break;
      }

      // One paragraph per entry is what limitLogsIfNeeded counts as a line, even when the message
      // contains line breaks.
      Paragraph paragraph = new Paragraph();

      Run timestampRun = new Run(timeStamp + " ");
      timestampRun.FontWeight = FontWeights.Bold;
      timestampRun.Foreground = logBrush;
      paragraph.Inlines.Add(timestampRun);

      Run logRun = new Run(msg);
      logRun.FontWeight = FontWeights.Normal;
      logRun.Foreground = logBrush;
      paragraph.Inlines.Add(logRun);

      logsTextBox.Document.Blocks.Add(paragraph);

      // Trimming after every addition keeps the paragraph count at the limit; with a limit of
      // 1000, the 1001st entry removes the oldest.
      limitLogsIfNeeded();

      // Without auto-scroll the view stays where the user left it.
      if (autoScrollLogsEnabled)
        logsTextBox.ScrollToEnd();
    }

    /// <summary>
    /// Same dispatch choice as log(string), with the exception turned into a red error line.
    /// </summary>
    public void log(Exception e)
    {
      if (forceThreadSafeLog)
        logThreadSafe(e);
      else
        logUiThread(e);
    }

    /// <summary>
    /// Goes back through log(string), so it is still posted when forceThreadSafeLog is set.
    /// </summary>
    public void logUiThread(Exception e)
    {
      log(ConvertExceptionToLogMsg(e), LogType.Error);
    }

    /// <summary>
    /// Can be called from any thread: it posts logUiThread to the log box dispatcher and returns
    /// without waiting for the line to be drawn.
    /// </summary>
    public void logThreadSafe(String msg, LogType logType = LogType.Normal)
    {
      logsTextBox.Dispatcher.BeginInvoke(new logDelegate(logUiThread), msg, logType);
    }

    public void logThreadSafe(Exception e)
    {
      logThreadSafe(ConvertExceptionToLogMsg(e), LogType.Error);
    }

    /// <summary>
    /// Returns the plain text of all log paragraphs; used by the copy-to-clipboard button.
    /// </summary>
    private String getLogsString()
    {
      var textRange = new TextRange(
          // TextPointer to the start of content in the RichTextBox.
          logsTextBox.Document.ContentStart,
          logsTextBox.Document.ContentEnd      // TextPointer to the end of content in the RichTextBox.
      );
      // TextRange.Text separates paragraphs with line breaks and drops formatting.
      return textRange.Text;
    }

    /// <summary>
    /// Removes the oldest paragraphs until no more than logLinesLimitCount remain. For example with
    /// a limit of 3 and 5 paragraphs, the first two are removed; a limit of 0 or less removes
    /// nothing.
    /// </summary>
    public void limitLogsIfNeeded()
    {
      if (0 < logLinesLimitCount)
      {
        // FirstBlock is the oldest entry, because logUiThread always appends at the end.
        while (logLinesLimitCount < logsTextBox.Document.Blocks.Count)
        {
          logsTextBox.Document.Blocks.Remove(logsTextBox.Document.Blocks.FirstBlock);
        }
      }
    }

    /// <summary>
    /// Used by the count text box so a change of count respects the current checkbox state.
    /// </summary>
    private void changeLogLinesLimit()
    {
      changeLogLinesLimit(logLinesLimitEnableCheckbox.IsChecked.GetValueOrDefault());
    }

    private void changeLogLinesLimit(bool enabled)
    {
      if (logLinesLimitCountTexBox == null)
        return; // avoid execution when MainWindows is initializing, occurs in Linux mono env.

      // Enabling with an empty count box reads 0, which means no limit.
      if (enabled)
      {
        // The count is parsed with Int32.Parse, so text that is not a number throws
        // FormatException here.
        logLinesLimitCount = getIntEditBox(logLinesLimitCountTexBox);

        // whenever we enable or modify the log limit we need to trim the logsTextBox to prevent it from being to long.
        limitLogsIfNeeded();
      }
      else
      {
        // 0 is the value limitLogsIfNeeded treats as disabled.
        logLinesLimitCount = 0; // set to zero to disable
      }
    }

    /// <summary>
    /// Sets whether a button is clickable and a text color that tells why. The button is enabled
    /// when the state allows it or when forceEnabled is set. Text is black when the state allows
    /// it, gray when only forceEnabled keeps it usable, and a lighter gray when it is disabled.
    /// </summary>
    private void SetButton(Button button, bool enabled, bool forceEnabled)
    {
      // forceEnabled overrides the state, so with lock UI unchecked every button stays clickable
      // in any state.
      button.IsEnabled = (forceEnabled || enabled);

      Brush foreground_color;

      // Checking enabled first means a button allowed by the state gets black text even when
      // forceEnabled is also set.
      if (enabled)
      {
        foreground_color =
          (Brush)new BrushConverter().ConvertFromString("#000000"); // black color
      }
      else if (forceEnabled)
      {
        foreground_color =
          (Brush)new BrushConverter().ConvertFromString("#808080"); // gray color
      }
      else
      {
        foreground_color =
          (Brush)new BrushConverter().ConvertFromString("#838383"); // lighter gray color
      }

      // Both branches set the same background, so the state shows only in the text color.
      Brush background_color;

      if (enabled)
      {
        background_color =
          (Brush)new BrushConverter().ConvertFromString("#DDDDDD"); // white color
      }
      else
      {
        background_color =
          (Brush)new BrushConverter().ConvertFromString("#DDDDDD"); // white color
      }

      // The text colour is the part that changes with the state.
      button.Background = background_color;
      button.Foreground = foreground_color;
    }

    /// <summary>
    /// Applies the enable rules for a state: each command button is enabled only in the state
    /// listed below, the settings boxes only in Closed, and everything is enabled when lock UI is
    /// not checked. The state is then stored in mState for the checkbox handlers to reapply.
    /// </summary>
    private void LockUi(UiDriverState state)
    {
      // A null (indeterminate) box counts as unchecked here.
      bool forceEnabled = lockUiCheckBox.IsChecked.GetValueOrDefault() == false;
      // Open and the three settings buttons need Closed; most commands need Open; the abort
      // buttons need the state of the command they abort.
      SetButton(openButton, state == UiDriverState.Closed, forceEnabled);
      SetButton(closeButton, state == UiDriverState.Open, forceEnabled);
      SetButton(performTransactionButton, state == UiDriverState.Open, forceEnabled);
      SetButton(abortButton, state == UiDriverState.PerformingTransaction, forceEnabled);
      SetButton(getLastTransactionButton, state == UiDriverState.Open, forceEnabled);
      SetButton(activateTerminalButton, state == UiDriverState.Open, forceEnabled);
      SetButton(getCardDataButton, state == UiDriverState.Open, forceEnabled);
      SetButton(abortGettingCardDataButton, state == UiDriverState.GettingCardData, forceEnabled);
      SetButton(transactionCancellationButton, state == UiDriverState.Open, forceEnabled);
      SetButton(pinChangeButton, state == UiDriverState.Open, forceEnabled);
      SetButton(abortPinChangeButton, state == UiDriverState.PinChanging, forceEnabled);
      SetButton(performCheckTransactionButton, state == UiDriverState.Open, forceEnabled);
      SetButton(balanceInquiryButton, state == UiDriverState.Open, forceEnabled);
      SetButton(updateTerminalButton, state == UiDriverState.Open, forceEnabled);
      SetButton(testConnectionButton, state == UiDriverState.Open, forceEnabled);
      SetButton(loadSettingsButton, state == UiDriverState.Closed, forceEnabled);
      SetButton(clearSettingsButton, state == UiDriverState.Closed, forceEnabled);
      SetButton(exampleSettingsButton, state == UiDriverState.Closed, forceEnabled);
      SetButton(giftCardReservationButton, state == UiDriverState.Open, forceEnabled);

      // Settings that can be modified
      bool UiSettingsEnabled = forceEnabled || state == UiDriverState.Closed;
      // The connection settings can only be edited while closed, so the values read in OpenDriver
      // match what the driver was opened with, unless lock UI is unchecked.
      ecrIdTextBox.IsEnabled = UiSettingsEnabled;
      poiIdTextBox.IsEnabled = UiSettingsEnabled;
      cashierIdTextBox.IsEnabled = UiSettingsEnabled;
      providerIdTextBox.IsEnabled = UiSettingsEnabled;
      appNameTextBox.IsEnabled = UiSettingsEnabled;
      versionTextBox.IsEnabled = UiSettingsEnabled;
      componentDescriptionTextBox.IsEnabled = UiSettingsEnabled;
      operatorLanguageTextBox.IsEnabled = UiSettingsEnabled;
      printerAvailableComboBox.IsEnabled = UiSettingsEnabled;
      addressTextBox.IsEnabled = UiSettingsEnabled;
      maxMessageSizeTextBox.IsEnabled = UiSettingsEnabled;
      tc1TextBox.IsEnabled = UiSettingsEnabled;
      tc2TextBox.IsEnabled = UiSettingsEnabled;

      // Stored last, after every control has been updated.
      mState = state;
    }

    /// <summary>
    /// Empties both receipt boxes; the other result fields are left as they are.
    /// </summary>
    private void ClearUiReceipts()
    {
      result_cashierReceipt_TextBox.Clear();
      result_customerReceipt_TextBox.Clear();
    }

    /// <summary>
    /// Called before commands that print receipts, so each new receipt starts in an empty box when
    /// auto-clear is on.
    /// </summary>
    private void ClearUiReceiptsIfNeeded()
    {
      // The null-conditional gives null when the checkbox is not there yet, and null compared with
      // true is false, so nothing is cleared.
      if (autoClearReceiptsCheckBox?.IsChecked.GetValueOrDefault() == true)
        ClearUiReceipts();
    }

    /// <summary>
    /// Removes every log paragraph; limitLogsIfNeeded then has nothing to trim.
    /// </summary>
    private void clearUiLogs()
    {
      logsTextBox.Document.Blocks.Clear();
    }

    /// <summary>
    /// Called at the start of most commands so the log shows only the new command when auto-clear
    /// is on.
    /// </summary>
    private void clearUiLogsIfNeeded()
    {
      if (autoClearLogsCheckBox?.IsChecked.GetValueOrDefault()==true)
        clearUiLogs();
    }
    
    /// <summary>
    /// Called once from the constructor after the driver exists; both parts call the driver.
    /// </summary>
    private void showVersions()
    {
      showVersionsInUi();
      showVersionsInLogs();
    }
    
    /// <summary>
    /// Puts the combined version in the window title and the driver library version next to the
    /// logs.
    /// </summary>
    private void showVersionsInUi()
    {
      // the ui version is displayed as the app name and version on the application window
      Title = appName + " v" + getAppVersion();

      // the logger part of the ui version is diplayed in textbox next to the logs
      libVersionTextBlock.Text = "Library ver: " + driver.getVersion();
    }

    /// <summary>
    /// Writes the application, driver and operating system versions as Normal log lines.
    /// </summary>
    private void showVersionsInLogs()
    {
      // for troubleshooting, print versions to logs
      log(appName + " version: " + getAppVersion());
      log("Driver version: " + driver.getVersion());
      log("Driver core version: " + driver.getCoreVersion());

      // Environment.OSVersion describes the running system, so a saved log records where it was
      // produced.
      log("Platform: " + Environment.OSVersion.Platform);
      log("OS Version: " + Environment.OSVersion.Version);
      log("OS Version String: " + Environment.OSVersion.VersionString);
      log("OS ServicePack: " + Environment.OSVersion.ServicePack);
      log("Is64BitOperatingSystem: " + Environment.Is64BitOperatingSystem);
      log("Is64BitProcess: " + Environment.Is64BitProcess);
    }

    /// <summary>
    /// Reads a text box as an optional string. Empty text gives null; when
    /// DriverHelper.allowNullString is set, text equal to nullStringTextMarker also gives null; any
    /// other text, including spaces, is returned unchanged.
    /// </summary>
    private String getNullableStringFromTextBox(TextBox textBox)
    {
      string value = textBox.Text;

      // Only when the marker is allowed is that text turned into null; otherwise the marker text
      // is sent as written.
      if (DriverHelper.allowNullString)
      {
        if (value == DriverHelper.nullStringTextMarker)
          return null;
      }

      // An empty box always means null, whatever allowNullString says.
      if (0 == value.Length)
        return null;

      return value;
    }

    /// <summary>
    /// Builds the ECR configuration sent to driver.open; every string field may end up null.
    /// </summary>
    private EcrConfiguration GetEcrConfigurationFromUi()
    {
      EcrConfiguration ecrConfiguration = new EcrConfiguration();
      ecrConfiguration.ecrId = getNullableStringFromTextBox(ecrIdTextBox);
      ecrConfiguration.poiId = getNullableStringFromTextBox(poiIdTextBox);
      ecrConfiguration.cashierId = getNullableStringFromTextBox(cashierIdTextBox);
      ecrConfiguration.providerId = getNullableStringFromTextBox(providerIdTextBox);
      ecrConfiguration.version = getNullableStringFromTextBox(versionTextBox);
      ecrConfiguration.appName = getNullableStringFromTextBox(appNameTextBox);
      ecrConfiguration.componentDescription = getNullableStringFromTextBox(componentDescriptionTextBox);
      ecrConfiguration.operatorLanguage = getNullableStringFromTextBox(operatorLanguageTextBox);
      // Throws when the combo box text is neither "Yes" nor "No".
      ecrConfiguration.printerAvailable = getPrinterAvailableComboBox();
      return ecrConfiguration;
    }

    /// <summary>
    /// Builds the POI configuration; the number boxes read as 0 when empty and throw
    /// FormatException on other text.
    /// </summary>
    private PoiConfiguration GetPoiConfigurationFromUi()
    {
      PoiConfiguration poiConfiguration = new PoiConfiguration();
      poiConfiguration.address = getNullableStringFromTextBox(addressTextBox);
      // The same maxMessageSize, tc1 and tc2 values are what loadSettings and fillExampleSettings
      // put in these boxes.
      poiConfiguration.maxMessageSize = getIntEditBox(maxMessageSizeTextBox);
      poiConfiguration.tc1 = getIntEditBox(tc1TextBox);
      poiConfiguration.tc2 = getIntEditBox(tc2TextBox);
      return poiConfiguration;
    }

    /// <summary>
    /// Builds transaction parameters from the form; the combo box readers throw on unknown text,
    /// amounts are read as long and the currency as int.
    /// </summary>
    private TransactionParams GetTransactionParamsFromUi()
    {
      TransactionParams transactionParams = new TransactionParams();
      // The type and mode come from the visible combo box text, not the selected index.
      transactionParams.type = getTransactionTypeComboBox();
      transactionParams.mode = getTransactionModeComboBox();
      transactionParams.amount = getLongEditBox(amountTextBox);
      transactionParams.amountTip = getLongEditBox(amountTipTextBox);
      transactionParams.amountCashback = getLongEditBox(amountCashbackTextBox);
      transactionParams.ecrTransactionId = getNullableStringFromTextBox(ecrTransactionIdTextBox);
      transactionParams.transactionReference = getNullableStringFromTextBox(transactionReferenceTextBox);
      // An empty currency box gives 0.
      transactionParams.currency = getIntEditBox(currencyTextBox);
      transactionParams.cashierId = getNullableStringFromTextBox(transactionCashierIdTextBox);
      transactionParams.merchantOption = getNullableStringFromTextBox(merchantOptionTextBox);
      return transactionParams;
    }

    /// <summary>
    /// Builds cancellation parameters from the same ecrTransactionId, amount, currency and cashier
    /// boxes used for transactions, plus the terminal transaction id.
    /// </summary>
    private CancellationParams GetCancellationParamsFromUi()
    {
      CancellationParams cancellationParams = new CancellationParams();
      cancellationParams.ecrTransactionId = getNullableStringFromTextBox(ecrTransactionIdTextBox);
      cancellationParams.terminalTransactionId = getNullableStringFromTextBox(terminalTransactionIdTextBox);
      cancellationParams.amount = getLongEditBox(amountTextBox);
      cancellationParams.currency = getIntEditBox(currencyTextBox);
      cancellationParams.cashierId = getNullableStringFromTextBox(transactionCashierIdTextBox);

      // Check parameters are attached only when at least one check box has text; for example an
      // empty track with a filled code still creates them, with an empty track.
      if (checkTrackTextBox.Text.Length > 0 || checkRlmcCodeTextBox.Text.Length > 0)
      {
        cancellationParams.checkParams = new CheckParams();
        cancellationParams.checkParams.checkTrack = checkTrackTextBox.Text;
        cancellationParams.checkParams.rlmcCode = checkRlmcCodeTextBox.Text;
      }

      return cancellationParams;
    }

    /// <summary>
    /// Builds gift card reservation parameters from the shared amount, currency and transaction id
    /// boxes and the two card id and product type boxes.
    /// </summary>
    private GiftCardReservationParams GetGiftCardReservationParamsFromUi()
    {
      GiftCardReservationParams reservationParams = new GiftCardReservationParams();
      reservationParams.amount = getLongEditBox(amountTextBox);
      reservationParams.currency = getIntEditBox(currencyTextBox);
      reservationParams.cardId1 = getNullableStringFromTextBox(cardId1TextBox);
      reservationParams.cardId2 = getNullableStringFromTextBox(cardId2TextBox);
      reservationParams.productType = getNullableStringFromTextBox(productTypeTextBox);
      reservationParams.ecrTransactionId = getNullableStringFromTextBox(ecrTransactionIdTextBox);
      return reservationParams;
    }

    /// <summary>
    /// Fills the test connection widgets and logs the status; the main result area is not touched.
    /// </summary>
    private void ShowTestConnectionStatus(TerminalStatus status)
    {
      // The prefix selects the controls named "test_connection_result_..." instead of
      // "result_...".
      ResultSetter.Of(this, "test_connection_result_")
                  .SetResultObject(status);
      log(DriverHelper.getTestConnectionStatusLogString(status));
    }

    /// <summary>
    /// Sets the header, marks every result field not applicable, then fills the card data fields,
    /// so fields not present in CardData show the not-applicable marker.
    /// </summary>
    private void ShowCardData(CardData cardData)
    {
      uiSetResultGroupBoxText(nameof(CardData));
      // false keeps the header just set, which a clearing setter would reset.
      GetResultSetter(false).NotApplicable<AllResultFields>()
                       .SetResultObject(cardData);
      log(DriverHelper.getCardDataLogString(cardData));
    }
    /// <summary>
    /// Same pattern as ShowCardData with the PIN change result.
    /// </summary>
    private void ShowPinChangeResult(PinChangeResult pinChangeResult)
    {
      uiSetResultGroupBoxText(nameof(PinChangeResult));
      GetResultSetter(false).NotApplicable<AllResultFields>() // as the seller performing a pin change as less 
                                                              // info that for a normal transaction, we set 'clearAllOutputWidgets' to false
                                                              // to display new info in the UI without clearing prev transaction result.
                            .SetResultObject(pinChangeResult);
      log(DriverHelper.getPinChangeResultLogString(pinChangeResult));
    }

    /// <summary>
    /// The first setter clears everything; the second, built without clearing so the new header
    /// survives, marks every field not applicable and fills in the cancellation fields.
    /// </summary>
    private void ShowCancellationResult(CancellationResult cancellationResult)
    {
      /** 'clearAllOutputWidgets' is set to 'true' since the cancellation is implemented on the driver client side.
      This means that the UI receives a cancellation result all on it's own.
      Now we don't want to display the cancellation results nor the transaction results but only
      the cancellation result's results.
      */
      GetResultSetter(true).Clear<AllResultFields>();
      // The header is set after the clearing setter, which would otherwise reset it.
      uiSetResultGroupBoxText(nameof(CancellationResult));
      GetResultSetter(false)
          .NotApplicable<AllResultFields>()
          .SetResultObject(cancellationResult);
      log(DriverHelper.getCancellationResultLogString(cancellationResult));
    }

    /// <summary>
    /// Sets the header, marks all fields not applicable, fills in the transaction fields and logs
    /// the result.
    /// </summary>
    private void ShowTransactionResult(TransactionResult transactionResult)
    {
      uiSetResultGroupBoxText(nameof(TransactionResult));
      GetResultSetter(false)
          .NotApplicable<AllResultFields>()
          .SetResultObject(transactionResult);
      log(DriverHelper.getTransactionResultLogString(transactionResult));
    }

    /// <summary>
    /// Shows the last transaction in the result widgets and in the log.
    /// </summary>
    private void ShowLastTransactionResult(LastTransactionResult lastTransactionResult)
    {
      ShowLastTransactionResultInUi(lastTransactionResult);
      showLastTransactionResultInLogs(lastTransactionResult);
    }

    /// <summary>
    /// The header names which part of the last result is present. For example, with
    /// transactionResult null and cancellationResult set it reads "Result
    /// (LastTransactionResult.cancellation)"; with all three null it reads "Result
    /// (LastTransactionResult)".
    /// </summary>
    private void ShowLastTransactionResultInUi(LastTransactionResult lastTransactionResult)
    {
      string resultGroupBoxText = nameof(LastTransactionResult);

      // The checks run in order, so if several parts are set the first one in this order names the
      // header.
      if (lastTransactionResult.transactionResult != null)
        resultGroupBoxText += ".transaction";
      else if (lastTransactionResult.cancellationResult != null)
        resultGroupBoxText += ".cancellation";
      else if (lastTransactionResult.giftCardReservationResult != null)
        resultGroupBoxText += ".giftCardReservation";

      // The setter was built with the three nested result members initialized, so their fields can
      // be set from this object.
      uiSetResultGroupBoxText(resultGroupBoxText);
      GetResultSetter(false)
          .NotApplicable<AllResultFields>()
          .SetResultObject(lastTransactionResult);
    }

    /// <summary>
    /// All text formatting is in DriverHelper; this only writes the string as one log entry.
    /// </summary>
    private void showLastTransactionResultInLogs(LastTransactionResult lastTransactionResult)
    {
      log(DriverHelper.getLastTransactionResultLogString(lastTransactionResult));
    }

    /// <summary>
    /// Called from the driver thread in onDualProcessing; BeginInvoke queues the drawing and
    /// returns at once.
    /// </summary>
    private void showIntermediateTransactionResultInUiThreadSafe(IntermediateTransactionResult intermediateTransactionResult)
    {
      result_type_TextBox.Dispatcher.BeginInvoke(new showIntermediateTransactionResultDelegate(showIntermediateTransactionResultInUi), intermediateTransactionResult);
    }

    /// <summary>
    /// null gives "Result (No current result)"; any other name is shown in parentheses.
    /// </summary>
    private void uiSetResultGroupBoxText(string name)
    {
      ResultGroupBox.Header = "Result (" + (name ?? "No current result") + ")";
    }

    /// <summary>
    /// Runs on the UI thread. It marks every field not applicable, then fills them from the
    /// transaction parameters and the card data carried by the intermediate result.
    /// </summary>
    private void showIntermediateTransactionResultInUi(IntermediateTransactionResult intermediateTransactionResult)
    {
      uiSetResultGroupBoxText(nameof(IntermediateTransactionResult));

      // false keeps the header just set and the receipts still on screen.
      GetResultSetter(false)
         .NotApplicable<AllResultFields>()
         .SetOrClearResultObject(intermediateTransactionResult.transactionParams)
         .SetOrClearResultObject(intermediateTransactionResult.cardData);
    }

    /// <summary>
    /// Activation results appear only in the log.
    /// </summary>
    private void showTerminalActivationResultInLogs(TerminalActivationResult terminalActivationResult)
    {
      log(DriverHelper.getTerminalActivationResultLogString(terminalActivationResult));
    }

    /// <summary>
    /// Update results appear only in the log.
    /// </summary>
    private void showTerminalUpdateResultInLogs(TerminalUpdateResult terminalUpdateResult)
    {
      log(DriverHelper.getTerminalUpdateResultLogString(terminalUpdateResult));
    }

    /// <summary>
    /// Fills the balance fields without changing the header, then logs the result.
    /// </summary>
    private void ShowBalanceInquiryResult(BalanceInquiryResult balanceInquiryResult)
    {
      GetResultSetter(false)
          .NotApplicable<AllResultFields>()
          .SetResultObject(balanceInquiryResult);
      showBalanceInquiryResultInLogs(balanceInquiryResult);
    }

    /// <summary>
    /// All text formatting is in DriverHelper; this only writes the string as one log entry.
    /// </summary>
    private void showBalanceInquiryResultInLogs(BalanceInquiryResult balanceInquiryResult)
    {
      log(DriverHelper.getBalanceInquiryResultLogString(balanceInquiryResult));
    }
    /// <summary>
    /// Copies every form field into the application settings and saves them. Combo boxes are stored
    /// by SelectedIndex and checkboxes as bool, with null read as false.
    /// </summary>
    private void SaveSettings()
    {
      // Settings.Default is the shared settings instance that loadSettings reads as well.
      Properties.Settings settings = Properties.Settings.Default;
      settings.ecrId = this.ecrIdTextBox.Text;
      settings.poiId = this.poiIdTextBox.Text;
      settings.cashierId = this.cashierIdTextBox.Text;
      settings.providerId = this.providerIdTextBox.Text;
      settings.appName = this.appNameTextBox.Text;
      settings.version = this.versionTextBox.Text;
      settings.componentDescription = this.componentDescriptionTextBox.Text;
      settings.operatorLanguage = this.operatorLanguageTextBox.Text;
      // Storing the index ties the saved value to the order of the items in the combo box.
      settings.printerAvailable = this.printerAvailableComboBox.SelectedIndex;
      settings.address = this.addressTextBox.Text;
      settings.maxMessageSize = this.maxMessageSizeTextBox.Text;
      settings.tc1 = this.tc1TextBox.Text;
      settings.tc2 = this.tc2TextBox.Text;
      settings.transactionType = this.transactionTypeComboBox.SelectedIndex;
      settings.transactionMode = this.transactionModeComboBox.SelectedIndex;
      settings.amount = this.amountTextBox.Text;
      settings.amountTip = this.amountTipTextBox.Text;
      settings.amountCashback = this.amountCashbackTextBox.Text;
      settings.transactionId = this.ecrTransactionIdTextBox.Text;
      settings.currency = this.currencyTextBox.Text;
      settings.transactionCashierId = this.transactionCashierIdTextBox.Text;
      settings.merchantOption = this.merchantOptionTextBox.Text;
      settings.terminalTransactionId = this.terminalTransactionIdTextBox.Text;
      settings.timeout = this.timeoutTextBox.Text;
      // The checkbox states are saved together with the text fields, so loadSettings restores the
      // behavior options too.
      settings.autoSaveSettings = this.autoSaveSettingsCheckBox.IsChecked.GetValueOrDefault();
      settings.autoClearLogs = this.autoClearLogsCheckBox.IsChecked.GetValueOrDefault();
      settings.autoClearReceipts = this.autoClearReceiptsCheckBox.IsChecked.GetValueOrDefault();
      settings.lockUi = this.lockUiCheckBox.IsChecked.GetValueOrDefault();
      settings.showDriverLogs = this.showDriverLogsCheckBox.IsChecked.GetValueOrDefault();
      settings.autoScrollLogs = this.autoScrollLogsCheckBox.IsChecked.GetValueOrDefault();
      settings.logLinesLimitEnable = this.logLinesLimitEnableCheckbox.IsChecked.GetValueOrDefault();
      settings.logLinesLimitCount = this.logLinesLimitCountTexBox.Text;
      settings.diagnosticOptions = this.diagnosticOptionTextBox.Text;

      // Without Save the assignments above stay only in memory.
      settings.Save();
    }

    /// <summary>
    /// Restores every field stored by SaveSettings, then copies the show-driver-logs and
    /// auto-scroll values into their flags.
    /// </summary>
    private void loadSettings()
    {
      Properties.Settings settings = Properties.Settings.Default;
      this.ecrIdTextBox.Text = settings.ecrId;
      this.poiIdTextBox.Text = settings.poiId;
      this.cashierIdTextBox.Text = settings.cashierId;
      this.providerIdTextBox.Text = settings.providerId;
      this.appNameTextBox.Text = settings.appName;
      this.versionTextBox.Text = settings.version;
      this.componentDescriptionTextBox.Text = settings.componentDescription;
      this.operatorLanguageTextBox.Text = settings.operatorLanguage;
      this.printerAvailableComboBox.SelectedIndex = settings.printerAvailable;
      this.addressTextBox.Text = settings.address;
      this.maxMessageSizeTextBox.Text = settings.maxMessageSize;
      this.tc1TextBox.Text = settings.tc1;
      this.tc2TextBox.Text = settings.tc2;
      this.transactionTypeComboBox.SelectedIndex = settings.transactionType;
      this.transactionModeComboBox.SelectedIndex = settings.transactionMode;
      this.amountTextBox.Text = settings.amount;
      this.amountTipTextBox.Text = settings.amountTip;
      this.amountCashbackTextBox.Text = settings.amountCashback;
      this.ecrTransactionIdTextBox.Text = settings.transactionId;
      this.currencyTextBox.Text = settings.currency;
      this.transactionCashierIdTextBox.Text = settings.transactionCashierId;
      this.merchantOptionTextBox.Text = settings.merchantOption;
      this.terminalTransactionIdTextBox.Text = settings.terminalTransactionId;
      this.timeoutTextBox.Text = settings.timeout;
      // Setting IsChecked fires the Checked or Unchecked handlers only when the value changes.
      this.autoSaveSettingsCheckBox.IsChecked = settings.autoSaveSettings;
      this.autoClearLogsCheckBox.IsChecked = settings.autoClearLogs;
      this.autoClearReceiptsCheckBox.IsChecked = settings.autoClearReceipts;
      this.lockUiCheckBox.IsChecked = settings.lockUi;
      this.showDriverLogsCheckBox.IsChecked = settings.showDriverLogs;
      this.autoScrollLogsCheckBox.IsChecked = settings.autoScrollLogs;
      this.logLinesLimitEnableCheckbox.IsChecked = settings.logLinesLimitEnable;
      this.logLinesLimitCountTexBox.Text = settings.logLinesLimitCount;
      this.diagnosticOptionTextBox.Text = settings.diagnosticOptions;

      // The flags are assigned directly because an unchanged checkbox raises no event, which would
      // leave a flag out of step with the stored value.
      showDriverLogsEnabled = settings.showDriverLogs;
      autoScrollLogsEnabled = settings.autoScrollLogs;
    }

    /// <summary>
    /// Empties the configuration and transaction boxes and resets the combo boxes to their first
    /// item; checkboxes and the log limit count are left as they are.
    /// </summary>
    private void clearSettings()
    {
      this.ecrIdTextBox.Clear();
      this.poiIdTextBox.Clear();
      this.cashierIdTextBox.Clear();
      this.providerIdTextBox.Clear();
      this.appNameTextBox.Clear();
      this.versionTextBox.Clear();
      this.componentDescriptionTextBox.Clear();
      this.operatorLanguageTextBox.Clear();
      // Index 0 selects the first item, so the combo box readers still find a valid text.
      this.printerAvailableComboBox.SelectedIndex = 0;
      this.addressTextBox.Clear();
      this.maxMessageSizeTextBox.Clear();
      this.tc1TextBox.Clear();
      this.tc2TextBox.Clear();
      this.transactionTypeComboBox.SelectedIndex = 0;
      this.transactionModeComboBox.SelectedIndex = 0;
      this.amountTextBox.Clear();
      this.amountTipTextBox.Clear();
      this.amountCashbackTextBox.Clear();
      this.ecrTransactionIdTextBox.Clear();
      this.currencyTextBox.Clear();
      this.transactionCashierIdTextBox.Clear();
      this.merchantOptionTextBox.Clear();
      this.terminalTransactionIdTextBox.Clear();
      this.timeoutTextBox.Clear();
      this.diagnosticOptionTextBox.Clear();
    }

    /// <summary>
    /// Fills the form with a complete example configuration and transaction.
    /// </summary>
    private void fillExampleSettings()
    {
      this.ecrIdTextBox.Text = "123";
      this.poiIdTextBox.Text = "321";
      this.cashierIdTextBox.Text = "456";
      this.providerIdTextBox.Text = "ExampleProvider";
      this.appNameTextBox.Text = appName;
      // The version comes from getAppVersion, so the driver must already exist.
      this.versionTextBox.Text = getAppVersion();
      this.componentDescriptionTextBox.Text = "";
      this.operatorLanguageTextBox.Text = "PL";
      this.printerAvailableComboBox.SelectedIndex = 0;
      this.addressTextBox.Text = "192.168.42.129:7778";
      this.maxMessageSizeTextBox.Text = "32768";
      this.tc1TextBox.Text = "1000";
      this.tc2TextBox.Text = "2000";
      this.transactionTypeComboBox.SelectedIndex = 0;
      this.transactionModeComboBox.SelectedIndex = 0;
      this.amountTextBox.Text = "1234";
      this.amountTipTextBox.Text = "0";
      this.amountCashbackTextBox.Text = "0";
      this.ecrTransactionIdTextBox.Text = "123";
      this.currencyTextBox.Text = "978";
      this.transactionCashierIdTextBox.Text = "666";
      this.merchantOptionTextBox.Text = "";
      this.terminalTransactionIdTextBox.Text = "";
      this.timeoutTextBox.Text = "0";
      // Setting these checkboxes fires their handlers when the value changes, so the log limit,
      // auto-scroll and driver log flags take effect at once.
      this.lockUiCheckBox.IsChecked = true;
      this.showDriverLogsCheckBox.IsChecked = true;
      this.autoScrollLogsCheckBox.IsChecked = true;
      this.logLinesLimitEnableCheckbox.IsChecked = true;
      this.logLinesLimitCountTexBox.Text = "1000";
      this.diagnosticOptionTextBox.Text = "";
    }

    /// <summary>
    /// Writes one line for each LogType so every log color can be seen side by side.
    /// </summary>
    private void LevelLogTest()
    {
      log("Normal level", LogType.Normal);

      log("Error level", LogType.Error);

      log("DriverVerbose level", LogType.DriverVerbose);

      log("DriverInfo level", LogType.DriverInfo);

      log("DriverDebug level", LogType.DriverDebug);

      log("DriverWarning level", LogType.DriverWarning);

      log("DriverError level", LogType.DriverError);
    }

    /// <summary>
    /// Maps the visible combo box text to a TransactionType by exact match.
    /// </summary>
    private TransactionType getTransactionTypeComboBox()
    {
      string txt = this.transactionTypeComboBox.Text;
      switch (txt)
      {
        case "Purchase":
          return TransactionType.Purchase;
        case "Refund":
          return TransactionType.Refund;
        case "CashAdvance":
          return TransactionType.CashAdvance;
        case "PreAuthorisation":
          return TransactionType.PreAuthorisation;
        case "PreAuthorisationCompletion":
          return TransactionType.PreAuthorisationCompletion;
        // Any other text, including an empty combo box, throws, which stops the command that was
        // reading the form.
        default:
          throw new Exception("Invalid TransactionType ComboxBox text: " + txt);
      }
    }

    /// <summary>
    /// Only "Direct" and "Dual" are accepted; Dual is the mode in which the driver calls
    /// onDualProcessing.
    /// </summary>
    private TransactionMode getTransactionModeComboBox()
    {
      string txt = this.transactionModeComboBox.Text;
      switch (txt)
      {
        case "Direct":
          return TransactionMode.Direct;
        case "Dual":
          return TransactionMode.Dual;
        default:
          throw new Exception("Invalid TransactionMode ComboxBox text: " + txt);
      }
    }

    /// <summary>
    /// "Yes" and "No" are the only accepted texts.
    /// </summary>
    private bool getPrinterAvailableComboBox()
    {
      string txt = this.printerAvailableComboBox.Text;
      switch (txt)
      {
        case "Yes":
          return true;
        case "No":
          return false;
        default:
          throw new Exception("Invalid PrinterAvailable ComboxBox text: " + txt);
      }
    }

    /// <summary>
    /// Reads a whole number from a text box: "" gives 0, "32768" gives 32768, and other text such
    /// as "12a" throws FormatException, or OverflowException above Int32.MaxValue.
    /// </summary>
    private int getIntEditBox(TextBox textBox)
    {
      string txt = textBox.Text;
      // Only the exactly empty string reads as 0; a box holding spaces still goes to Int32.Parse
      // and throws.
      if ("" == txt)
        return 0;
      else
        return Int32.Parse(txt);
    }

    /// <summary>
    /// Same rules as getIntEditBox with Int64, so amounts can go up to Int64.MaxValue.
    /// </summary>
    private long getLongEditBox(TextBox textBox)
    {
      string txt = textBox.Text;
      if ("" == txt)
        return 0;
      else
        return Int64.Parse(txt);
    }
  }
}
