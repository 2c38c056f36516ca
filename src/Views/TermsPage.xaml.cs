/*
 * Code-behind of the terms page, which only loads its XAML layout.
 */
namespace DalvaRen.Views;

public partial class TermsPage : ContentPage
{
    public TermsPage()
    {
        InitializeComponent();
    }
}
