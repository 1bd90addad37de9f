/*
 * Parameterless callback types: DoHandler returns nothing and DoesHandler returns a bool.
 */
namespace BoxUser.Business
{
    public delegate void DoHandler();
    public delegate bool DoesHandler();
}
