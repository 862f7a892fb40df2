/*
 * Declares a delegate type that receives a single integer action identifier.
 */
namespace DortaZa
{
    public delegate void OnProgressIndicatorCanceled(int actionId);
}
