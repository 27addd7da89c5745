 

/*
 * Declares an internal Credential class with no members, in namespace MySql.
 */
namespace Valnotia.Systems.MySql
{
    class Credential
    {
    }
}
