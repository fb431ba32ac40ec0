namespace WelneVel.App.Controls
{
    // Notification Type
    internal enum NotifyType { Information, Success, Error, Warning }
}
