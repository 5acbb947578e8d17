/*
 * Runs a three-step dialog over the products that were selected when it was built: a start page, a
 * sequential update of each product, and a result page. BuildStep dispatches on _step; the button
 * moves from start to updating, asks the current updater to terminate during updating, and hides
 * the dialog on the result page. During updating, NextProduct starts one product's update and
 * advances _currentProduct; when that update's task completes, NextProduct is queued on the
 * dispatcher again, until the index reaches the count and the result step takes over. Updater
 * progress events reach the progress bar or the install caption through the dispatcher.
 */
namespace SoftwareUpdate.Controls
{
  #region using
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Controls;
  using Tools = LorvoTia.Core.Helpers.Globals;
  using Prop = SoftwareUpdate.Properties;
  using LorvoTia.Core;
  
  #endregion

  #region UpdateDlg
  /// <summary>
  /// Interaktionslogik für UpdateDlg.xaml
  /// </summary>
  public partial class UpdateDlg : UserControl
  {
    private List<UpdateProduct> _products;
    private UpdateDlg.eStep _step;
    private IUpdater _currentUpdater;
    private Task _updateTask;
    /// <summary>
    /// Index of the next product to start; it is incremented right after StartUpdate is called, so
    /// while an update runs it is one past the running product.
    /// </summary>
    private int _currentProduct;
    private bool _isSuccess;

    public UpdateDlg(List<UpdateProduct> products)
    {
      // Copies only the products selected at construction; later selection changes do not alter
      // which products this dialog updates.
      this._products = new List<UpdateProduct>();
      foreach (UpdateProduct product in products)
      {
        if (product.IsSelected)
          this._products.Add(product);
      }
      this.InitializeComponent();
      Loaded += new RoutedEventHandler(UpdateDlg_Loaded);
    }

    private void UpdateDlg_Loaded(object sender, RoutedEventArgs e) => this.BuildStep();

    private void BuildStep()
    {
      switch (_step)
      {
        case eStep.Start:
          this.BuildStart();
          break;
        case eStep.Updating:
          NextProduct();
          break;
        case eStep.Result:
          this.BuildResult();
          break;
      }
    }

    private async Task Update(UpdateProduct product)
    {
      _currentUpdater = product.Updater;
      _currentUpdater.Progress += new IUpdater.ProgressEventHandler(this.Updater_Progress);
      _updateTask = product.Update();
      await _updateTask;
      _updateTask = null;
      // Unsubscribes before moving on so a finished updater no longer drives this dialog's
      // progress display.
      product.Updater.Progress -= new IUpdater.ProgressEventHandler(this.Updater_Progress);
      // Queued through the dispatcher so the next product's captions and update are set up on the
      // UI thread.
      await Dispatcher.BeginInvoke(new Delegate_NextProduct(NextProduct));
    }

    private async void StartUpdate(UpdateProduct product)
    {
      Grid.SetColumnSpan(CurrentStepContent, 1);
      CurrentStepProgress.CurrentText = "";
      CurrentStepProgress.Value = 1.0;
      CurrentStepProgress.Visibility = Visibility.Visible;
      await Update(product);
    }

    /// <summary>
    /// Forwards to OnProgress through BeginInvoke so the controls are touched on the dispatcher
    /// thread whichever thread raised the event.
    /// </summary>
    private void Updater_Progress(object sender, IUpdater.IUpdaterProgressEventArgs e) =>
      Dispatcher.BeginInvoke(new Delegate_Progress(this.OnProgress), e);

    private void OnProgress(IUpdater.IUpdaterProgressEventArgs e)
    {
      if (e.Step == IUpdater.ProgressStep.Install)
      {
        CurrentStepProgress.Visibility = Visibility.Collapsed;
        Grid.SetColumnSpan(CurrentStepContent, 2);
        CurrentStepContent.Text = Prop.Resources.DlgStep2Install;
      }
      else
      {
        if (e.Step != IUpdater.ProgressStep.Download)
          return;
        // Byte text is shown only when the total is known, that is positive; the bar value is set
        // either way.
        if (e.TotalBytes > 0L)
          CurrentStepProgress.CurrentText = Tools.SizeInBytesToString((ulong) e.DownloadedBytes, true) + " / " + Tools.SizeInBytesToString((ulong) e.TotalBytes, true);
        CurrentStepProgress.Value = e.Progress;
      }
    }

    private void NextProduct()
    {
      // With zero selected products this holds at once, so the dialog goes straight to the result
      // step.
      if (this._currentProduct == this._products.Count)
      {
        this._step = eStep.Result;
        this.BuildStep();
      }
      else
      {
        // Example: with 3 products and _currentProduct 0 the step text is formatted with 1 and 3.
        CurrentStep.Text = string.Format(Prop.Resources.DlgStep2Text, _currentProduct + 1, _products.Count);
        BtnNext1.Visibility = Visibility.Visible;
        BtnText.Visibility = Visibility.Visible;
        BtnText.Text = Prop.Resources.DlgBtnSkip;
        CurrentStepContent.Text = string.Format(Prop.Resources.DlgStep2Download, _products[_currentProduct].DisplayName);
        StartUpdate(_products[this._currentProduct]);
        this._currentProduct++;
      }
    }

    private void BuildResult()
    {
      CurrentStep.Text = string.Format(Prop.Resources.DlgStep3Text, _products.Count);
      BtnNext1.Visibility = Visibility.Visible;
      BtnText.Visibility = Visibility.Visible;
      BtnText.Text = Prop.Resources.DlgBtnClose;
      int count = _products.Count;
      // Removes from the dialog's own copy; success means at least one product was updated, e.g. 4
      // products with 3 updated leaves 1, so 3 is reported and _isSuccess is true.
      _products.RemoveAll(m => m.IsUpdated);
      _isSuccess = count > _products.Count;
      CurrentStepContent.Text = string.Format(Prop.Resources.DlgStep3, (count - _products.Count));
    }

    private void BuildStart()
    {
      if (_products.Count == 1)
      {
        CurrentStep.Text = Prop.Resources.DlgStep1Text1;
        CurrentStepContent.Text = Prop.Resources.DlgStep1Content1;
      }
      else
      {
        CurrentStep.Text = string.Format(Prop.Resources.DlgStep1Text, _products.Count);
        CurrentStepContent.Text = string.Format(Prop.Resources.DlgStep1Content, _products.Count);
      }
      BtnNext1.Visibility = Visibility.Visible;
      BtnText.Visibility = Visibility.Visible;
      BtnText.Text = Prop.Resources.DlgBtn;
    }

    private void BtnNext1_Click(object sender, RoutedEventArgs e)
    {
      if (this._step == eStep.Start)
      {
        this._step = eStep.Updating;
        this.BuildStep();
      }
      else if (this._step == eStep.Updating)
      {
        if (this._currentUpdater == null)
          return;
        // During updating the button is captioned skip and terminates the running update process;
        // the sequence continues with the next product once that update's task ends.
        this._currentUpdater.TerminateCurrentUpdateProcess();
      }
      else
      {
        if (this._step != eStep.Result)
          return;
        this._currentUpdater = null;
        this.Visibility = Visibility.Collapsed;
        if (!_isSuccess)
          return;
        Firework.Fire(true);
      }
    }

    private delegate void Delegate_NextProduct();

    private delegate void Delegate_Progress(IUpdater.IUpdaterProgressEventArgs e);

    private enum eStep
    {
      Start,
      Updating,
      Result,
    }
  }
  #endregion
}
