/// <summary>
/// Declares three members: an availability check, an object-typed data getter and Reset.
/// </summary>
interface IStepper
{
    bool IsAvailable();
    
    object GetData();
    
    void Reset();
}
