/*
 * Shows a loading state until the update engine has finished its check, then shows either the
 * product list views or a no-updates message. The first instance starts a background task that
 * polls UpdateMachine.Instance.CheckDone every 500 ms, records the update count, sets the static
 * _productsLoaded flag and marshals OnLoaded back to the UI thread. Instances created after the
 * flag is set call Check synchronously in the constructor and run OnLoaded at once.
 */
namespace SoftwareUpdate.Controls
{
  #region using
  using System;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using SoftwareUpdate.UpdaterEngine;

  #endregion

  #region UpdateLoaderCtrl
  /// <summary>
  /// Interaktionslogik für UpdateLoaderCtrl.xaml
  /// </summary>
  public partial class UpdateLoaderCtrl : UserControl
  {
    /// <summary>
    /// Static and volatile so the flag set on the background thread is seen by instances created
    /// later on the UI thread.
    /// </summary>
    private static volatile bool _productsLoaded;
    private Task _loadTask;
    private int _countOfUpdates;

    public UpdateLoaderCtrl()
    {
      this.InitializeComponent();
      this.CurrentStep.Text = Properties.Resources.LoaderText;
      Loaded += new RoutedEventHandler(this.UpdateLoaderCtrl_Loaded);
      if (UpdateLoaderCtrl._productsLoaded)
      {
        // a later control shows the products the first one loaded
        this._countOfUpdates = UpdateMachine.Instance.Check();
        this.OnLoaded();
      }
      if (UpdateLoaderCtrl._productsLoaded || this._loadTask != null)
        return;
      _loadTask = Task.Factory.StartNew(() => UpdateLoaderCtrl.LoadProducts(this));
    }

    private void UpdateLoaderCtrl_Loaded(object sender, RoutedEventArgs e) =>
      this.PbProgress.HideText();

    private static void LoadProducts(UpdateLoaderCtrl self)
    {
      if (UpdateLoaderCtrl._productsLoaded)
        return;
      self._countOfUpdates = UpdateMachine.Instance.Check();
      while (!UpdateMachine.Instance.CheckDone)
        Thread.Sleep(500);
      // Checked again after CheckDone turns true so the count reflects the finished check.
      self._countOfUpdates = UpdateMachine.Instance.Check();
      UpdateLoaderCtrl._productsLoaded = true;
      self.Dispatcher.BeginInvoke(new UpdateLoaderCtrl.Delegate_OnLoaded(self.OnLoaded));
    }

    private void OnLoaded()
    {
      // Both views receive the same UpdateProducts list instance, so removals made through either
      // are seen by the other.
      if (this._countOfUpdates > 0)
      {
        this.ContentHost.Content = new BasicOuterView(new UpdateView(UpdateMachine.Instance.UpdateProducts), UpdateMachine.Instance.UpdateProducts);
        this.PbProgress.Visibility = Visibility.Collapsed;
        this.CurrentStep.Visibility = Visibility.Collapsed;
        this.ContentHost.Visibility = Visibility.Visible;
      }
      else
      {
        this.PbProgress.Visibility = Visibility.Collapsed;
        this.CurrentStep.Text = Properties.Resources.CheckResult0;
      }
    }

    private delegate void Delegate_OnLoaded();
  }
  #endregion
}
