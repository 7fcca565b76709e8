namespace RentaVex.EnumTypes
{
    /// <summary>
    /// Definition of the validation result retrieved from the database with validate.
    /// </summary>
    public enum RentaVexValidationResult
    {
        /// <summary>
        /// The data set do not exist in the data base.
        /// </summary>
        DataSetDoesNotExist,

        /// <summary>
        /// The data set is valid and match the RentaVex.
        /// </summary>
        Ok,

        /// <summary>
        /// The data set do not match the RentaVex.
        /// </summary>
        SchemaDoesNotMatch
    }
}
