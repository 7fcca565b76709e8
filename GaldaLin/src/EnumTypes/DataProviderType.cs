namespace GaldaLin.EnumTypes;

/// <summary>
/// Used to identify the channel from where the data orgianates
/// </summary>
public enum DataProviderType
{
    /// <summary>
    /// Members after X2 take implicit values 1 to 3. Reordering or inserting members changes those
    /// numbers.
    /// </summary>
    X2 = 0,
    LoA,
    RIS,  
    Timeline
}
