/*
 * Holds no members; it only gives the settings code a type to read and write.
 */
namespace NyxUpdate
{
    public class ConnectionSettings
    {
    }
}
