/*
 * Avalonia user control whose constructor only loads its paired AXAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace SocialNewsApp.Views;

public partial class CommentControl : UserControl
{
    public CommentControl()
    {
        InitializeComponent();
    }
}
