namespace WelneVel.CommonUtils.Logger
{
    /// <summary>
    /// The product's logger: the default channel of IntelligentClass.Logger (log4net, one rolling
    /// file per process under Logs, and the console), so every assembly writes the same file.
    /// </summary>
    public sealed class Log : IntelligentClass.Logger.Log<IntelligentClass.Logger.Default> { }
}
