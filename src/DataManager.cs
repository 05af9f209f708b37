using System;
using System.Collections.Generic;

namespace EntityCreator
{
    /// <summary>
    /// Keeps the data each scene was last opened with, by its type.
    /// </summary>
    public static class DataManager
    {
        private static Dictionary<Type, object> data = new Dictionary<Type, object>();

        public static void SetData<T>(T value)
        {
            data[typeof(T)] = value;
        }

        public static T GetData<T>()
        {
            return data.TryGetValue(typeof(T), out object value) ? (T)value : default;
        }
    }
}
