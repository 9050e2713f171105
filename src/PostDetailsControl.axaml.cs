/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace SocialNewsApp.Views;

public partial class PostDetailsControl : UserControl
{
    public PostDetailsControl()
    {
        InitializeComponent();
    }
}
