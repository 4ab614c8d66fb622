/*
 * True when the type is assignable to TInterface but is not TInterface itself.
 */
using System;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class TypeExtensions
    {
        public static bool ImplementsInterface<TInterface>(this Type type)
        {
            return typeof(TInterface).IsAssignableFrom(type) && type != typeof(TInterface);
        }
    }
}
