using DalvaRen.Views;

namespace DalvaRen;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();
    }

    // The pages find this root through Application.Current.MainPage, which is the first window's page.
    protected override Window CreateWindow(IActivationState? activationState) => new Window(new MainPage());
}
