/*
 * A callback that takes five typed arguments through apply and returns nothing.
 */
namespace XbrlAssertionNet.Utilities
{
    public interface FiveArgConsumer<T1, T2, T3, T4, T5>
    {
        void apply(T1 t1, T2 t2, T3 t3, T4 t4, T5 t5);
    }
}
