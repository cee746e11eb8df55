/*
 * Declares three log levels, All, Info and Error, as enum values.
 */
namespace Web.Log
{
    public enum Level
    {
        All,
        Info,
        Error
    }
}
