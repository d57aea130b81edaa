// HandyControl 的替身：Growl 与 MessageBox 只含本项目调用的成员，以 WPF 的 MessageBox 显示。
using System.Windows;

namespace HandyControl.Controls
{
    /// <summary>
    /// 通知
    /// </summary>
    public static class Growl
    {
        public static void Warning(string message) => System.Windows.MessageBox.Show(message, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);

        public static void Success(string message) => System.Windows.MessageBox.Show(message, "成功", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// 消息框
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Error(string messageBoxText, string caption = "错误") => System.Windows.MessageBox.Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.Error);
    }
}
