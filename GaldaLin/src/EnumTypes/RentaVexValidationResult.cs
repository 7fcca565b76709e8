/*
 * Implicitly numbered, so DataSetDoesNotExist (zero), not Ok, is the default value.
 */
namespace GaldaLin.EnumTypes;

public enum RentaVexValidationResult
{
    DataSetDoesNotExist,
    Ok,
    SchemaDoesNotMatch
}
