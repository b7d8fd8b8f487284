/*
 * Names the two solver choices, Jacobi and Gauss, as enum values.
 */
namespace CambamPlugin.UI
{
    public enum SolverType 
    {
        Jacobi,
        Gauss
    }
}
