/*
 * Declares an empty class with no members.
 */
namespace TS_Factory_Settings
{
    class CreateNewProject
    { 
    }
}
