/*
 * Hosts an update list control in its grid and keeps a selection-driven action bar in step with a
 * list of UpdateProduct objects. SetProducts must run before AddControl, because AddControl at
 * once recounts the selection from that list, and each product's SelectChanged event then runs the
 * same recount. The count sets the select-all caption, whether the main button is enabled, its
 * subline text and whether a lock image shows while Protector is not unlocked. Clicking the main
 * button unlocks if needed, runs the update dialog modally, then drops updated products from the
 * list and refreshes the views.
 */
namespace SoftwareUpdate.Controls
{
  #region using
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Windows.Controls;
  using LorvoTia.Core;
  using Prop = Properties;
  using SmartProtect;
  
  #endregion

  #region BasicInnerView
  /// <summary>
  /// Interaktionslogik für BasicInnerView.xaml
  /// </summary>
  public partial class BasicInnerView : UserControl
  {
    /// <summary>
    /// Kept by reference, not copied, so removals made here are seen by every other holder of the
    /// same list, such as the UpdateView built over it in UpdateLoaderCtrl.
    /// </summary>
    private List<UpdateProduct> _products;

    /// <summary>
    /// Set by AddControl through a cast, so the control passed there must be an UpdateView or the
    /// cast throws.
    /// </summary>
    private UpdateView _child;

    public BasicInnerView()
    {
      InitializeComponent();
      // Starts disabled and dimmed as for zero selected; the real state is set once AddControl
      // recounts.
      this.BtnBack.IsEnabled = false;
      this.BtnBack.Opacity = 0.5;
      this.BtnBackText.Text = Prop.Resources.UIBtnCaption;
      this.BtnSubline.Text = Prop.Resources.UIBtnCaptionSubline0;
      this.BtnSubline.Opacity = 0.5;
      Loaded += BasicInnerView_Loaded;
    }

    void BasicInnerView_Loaded(object sender, RoutedEventArgs e)
    {
    }

    public void SetProducts(List<UpdateProduct> products)
    {
      this._products = products;
      foreach (UpdateProduct product in _products)
        product.SelectChanged += new UpdateProduct.SelectChangedEventHandler(this.BasicInnerView_OnChanged);
      BasicInnerView_Loaded(null, null);
    }

    public void AddControl(Control control)
    {
      this.MainGrid.Children.Add(control);
      this._child = (UpdateView) control;
      Grid.SetRow(control, 0);
      BasicInnerView_OnChanged();
    }

    private void BasicInnerView_OnChanged()
    {
      int selectedCount = 0;
      foreach (UpdateProduct product in this._products)
      {
        if (product.IsSelected)
          ++selectedCount;
      }
      // Example: with 3 products and 2 selected the select-all button is at full opacity and
      // offers "all"; with all 3 selected it dims and offers "none".
      if (selectedCount != this._products.Count)
      {
        this.BtnAll.Opacity = 1.0;
        this.BtnAllText.Text = Prop.Resources.UIBtnCaptionAll;
      }
      else
      {
        this.BtnAll.Opacity = 0.5;
        this.BtnAllText.Text = Prop.Resources.UIBtnCaptionNone;
      }
      if (selectedCount == 0)
      {
        this.BtnBack.IsEnabled = false;
        this.BtnBack.Opacity = 0.5;
        this.BtnSubline.Text = Prop.Resources.UIBtnCaptionSubline0;
        this.BtnSubline.Opacity = 0.5;
        this.BtnBackText.Opacity = 0.5;
        this.ImgLock.Visibility = Visibility.Collapsed;
      }
      else
      {
        this.BtnSubline.Visibility = Visibility.Visible;
        if (selectedCount == 1)
          this.BtnSubline.Text = Prop.Resources.UIBtnCaptionSubline1;
        else
          this.BtnSubline.Text = string.Format(Prop.Resources.UIBtnCaptionSubline, selectedCount);
        this.BtnBack.IsEnabled = true;
        this.BtnBack.Opacity = 1.0;
        this.BtnSubline.Opacity = 1.0;
        this.BtnBackText.Opacity = 1.0;
        // When unlocked the method returns here, so the lock image keeps whatever visibility it
        // had; it is made visible only while still locked.
        if (Protector.Instance.State == Protector.eProtectState.Unlocked)
          return;
        this.ImgLock.Visibility = Visibility.Visible;
      }
    }

    private void Btn_Click(object sender, RoutedEventArgs e)
    {
      if (Protector.Instance.State != Protector.eProtectState.Unlocked)
      {
        UnlockableWindow.ClickUnlock();
        // If the unlock attempt leaves the state locked, the dialog is not shown and the selection
        // stays as it was.
        if (Protector.Instance.State != Protector.eProtectState.Unlocked)
          return;
        this.ImgLock.Visibility = Visibility.Collapsed;
      }
      Dialogs.ShowModal(new UpdateDlg(this._products), Prop.Resources.DisplayName, 0.5, 0.6, false);
      // The dialog is modal, so this runs after it closes; products it updated are removed from
      // the list before the counts and views are recomputed.
      this._products.RemoveAll(m => m.IsUpdated);
      this.BasicInnerView_OnChanged();
      if (SoftwareUpdateBase.Instance != null)
        SoftwareUpdateBase.Instance.Refresh();
      if (this._child != null)
        this._child.Refresh();
    }

    private void Btn_All(object sender, RoutedEventArgs e)
    {
      // Toggle rule: if any product is unselected, every product gets selected, otherwise every
      // product gets cleared; an empty list counts as all selected.
      bool allSelected = true;
      foreach (UpdateProduct product in this._products)
        allSelected = allSelected && product.IsSelected;
      if (!allSelected)
      {
        foreach (UpdateProduct product in this._products)
          product.IsSelected = true;
      }
      else
      {
        foreach (UpdateProduct product in this._products)
          product.IsSelected = false;
      }
      if (this._child == null)
        return;
      this._child.Refresh();
    }
  }
  #endregion
}
