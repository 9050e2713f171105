/*
 * Avalonia user control whose layout comes from its paired AXAML markup.
 */
using Avalonia.Controls;

namespace SocialNewsApp.Views;

public partial class PostEditorControl : UserControl
{
    public PostEditorControl()
    {
        // Loads the markup-defined controls; they don't exist before this call.
        InitializeComponent();
    }
}
