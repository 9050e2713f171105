/*
 * Avalonia user control whose constructor loads the layout defined in its markup.
 */
using Avalonia.Controls;
using SocialNewsApp.ViewModels;

namespace SocialNewsApp.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        // Builds the child controls from the paired markup, so they exist only after this call.
        InitializeComponent();        
    }
}
