/*
 * Creates instances with Activator, which needs a public parameterless constructor.
 */
using System;
using ElneTia.Interfaces;

namespace ElneTia.Adapter
{
    public class BasicFactory<T> : IFactory<T>
    {
        public T Create()
        {
            return Activator.CreateInstance<T>();
        }
    }
}
