/*
 * Keeps four routed UI commands as shared static instances, so every binding or menu item that
 * refers to IECommands.New, Close, Quit or About reaches the same object. New, Quit and About
 * carry default key gestures (Ctrl+N, Alt+F4, F1), which WPF matches once the command is bound;
 * Close has none.
 */
using System.Windows.Input;

namespace IE_WPF_WinForms
{
    /// <summary>
    /// Commands of the main window; MainWindow binds them to its handlers.
    /// </summary>
    public static class IECommands
    {
        /// <summary>
        /// The arguments are the display text, the command name and the owner type the command is
        /// registered under.
        /// </summary>
        private static RoutedUICommand m_cmdNew = new RoutedUICommand("新建", "New", typeof(IECommands),
            new InputGestureCollection { new KeyGesture(Key.N, ModifierKeys.Control) });
        private static RoutedUICommand m_cmdClose = new RoutedUICommand("关闭", "Close", typeof(IECommands));
        private static RoutedUICommand m_cmdQuit = new RoutedUICommand("退出", "Quit", typeof(IECommands),
            new InputGestureCollection { new KeyGesture(Key.F4, ModifierKeys.Alt) });
        private static RoutedUICommand m_cmdAbout = new RoutedUICommand("关于", "About", typeof(IECommands),
            new InputGestureCollection { new KeyGesture(Key.F1) });

        public static RoutedUICommand New
        {
            get { return m_cmdNew; }
        }

        public static RoutedUICommand Close
        {
            get { return m_cmdClose; }
        }

        public static RoutedUICommand Quit
        {
            get { return m_cmdQuit; }
        }

        public static RoutedUICommand About
        {
            get { return m_cmdAbout; }
        }
    }
}
