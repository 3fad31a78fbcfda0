/// <summary>
/// Declares one method, GetHost, which returns an IStepper.
/// </summary>
interface ISeedSource
{
    IStepper GetHost();
}
