using Avalonia.Controls;
using Avalonia.Interactivity;
using SocialNewsApp.Models;
using Avalonia.Input;
using Avalonia.VisualTree;
using Avalonia;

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
        // A tap on the vote button or the link is theirs alone, not a wish for the details.
        if ((e.Source as Visual)?.FindAncestorOfType<Button>(true) != null)
            return;
        (DataContext as Post)!.DetailsCommand.Execute(default);
    }
}
