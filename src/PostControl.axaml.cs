using Avalonia.Controls;
using Avalonia.Interactivity;
using SocialNewsApp.Models;
using Avalonia.Input;

namespace SocialNewsApp.Views;

public partial class PostControl : UserControl
{
    public PostControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Assumes DataContext is a Post; any other value throws NullReferenceException.
    /// </summary>
    private void Grid_Tapped(object sender, TappedEventArgs e)
    {
        (DataContext as Post)!.DetailsCommand.Execute(default);
    }
}
