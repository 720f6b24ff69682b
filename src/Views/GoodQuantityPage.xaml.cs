/*
 * Shows a view model's quantity on a modal page: OK applies the model, fires OkClicked and closes
 * the page; Cancel fires CancelClicked and closes without applying.
 */
using System;
using ElvoNex.ViewModels;
using Microsoft.Maui.Controls;

namespace ElvoNex.Views;

public partial class GoodQuantityPage : ContentPage
{
    readonly GoodQuantityViewModel _model;

    public Action OkClicked;
    public Action CancelClicked;
    public GoodQuantityPage(GoodQuantityViewModel model)
    {
        InitializeComponent();
        // The field and the binding context hold the same instance, so Apply acts on what the
        // controls edited.
        BindingContext = _model = model;
    }

    void OkClick(object sender, EventArgs e)
    {
        // Apply runs before the callback, so the OkClicked handler sees the applied values.
        _model.Apply();
        OkClicked?.Invoke();
        Navigation.PopModalAsync();
    }

    void CancelClick(object sender, EventArgs e)
    {
        CancelClicked?.Invoke();
        Navigation.PopModalAsync();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Focus is set once after 500 ms, since returning false stops the timer; edit mode focuses
        // Quantity, otherwise AddQuantity.
        Application.Current.Dispatcher.StartTimer(TimeSpan.FromMilliseconds(500), () =>
        {
            if (_model.EditMode)
                Quantity.Focus();
            else
                AddQuantity.Focus();
            return false;
        });
    }
}
