/// <summary>
/// Holds two version strings as internal constants and has no behavior.
/// </summary>
internal class ProcessedByFody
{
    internal const string FodyVersion = "6.0.0.0";
    internal const string Costura = "4.1.0.0";
}
