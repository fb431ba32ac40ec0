namespace WelneVel.Setup
{
    /// <summary>
    /// Protocol of a firewall port rule.
    /// </summary>
    public enum FirewallProtocolType
    {
        TCP,
        UDP
    }
}
