using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Common
{
    public static class Extensions
    {
        private const BindingFlags INSTANCE_FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Creates a jagged array of type T with one length for each level, for example
        /// bool[][][] with { 25, 25, 25 }. The innermost elements keep their default value.
        /// </summary>
        public static T CreateJaggedArray<T>(int[] lengths)
        {
            return (T)_createJaggedArray(typeof(T).GetElementType(), 0, lengths);
        }

        /// <summary>
        /// Puts a new T in every slot.
        /// </summary>
        public static void Populate<T>(this T[] array) where T : new()
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = new T();
            }
        }

        public static void Populate<T>(this T[,] array) where T : new()
        {
            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    array[i, j] = new T();
                }
            }
        }

        public static IEnumerable<T> Where<T>(this T[,] array, Func<T, bool> predicate)
        {
            return array.Cast<T>().Where(predicate);
        }

        public static int Sum<T>(this T[,] array, Func<T, int> selector)
        {
            return array.Cast<T>().Sum(selector);
        }

        /// <summary>
        /// Stores each instance field of T under its name, leaving out the fields marked
        /// [Unserializable].
        /// </summary>
        public static void GetObjectData<T>(T instance, SerializationInfo info)
        {
            foreach (FieldInfo field in _serializableFields<T>())
            {
                info.AddValue(field.Name, field.GetValue(instance), field.FieldType);
            }
        }

        /// <summary>
        /// Restores the fields that GetObjectData stored.
        /// </summary>
        public static void DeserializeObjectData<T>(T instance, SerializationInfo info)
        {
            foreach (FieldInfo field in _serializableFields<T>())
            {
                field.SetValue(instance, info.GetValue(field.Name, field.FieldType));
            }
        }

        private static IEnumerable<FieldInfo> _serializableFields<T>()
        {
            return typeof(T).GetFields(INSTANCE_FIELDS).Where(x => !x.IsDefined(typeof(Bioverse.Unserializable), false));
        }

        private static object _createJaggedArray(Type elementType, int level, int[] lengths)
        {
            Array array = Array.CreateInstance(elementType, lengths[level]);
            if (elementType.IsArray)
            {
                for (int i = 0; i < lengths[level]; i++)
                {
                    array.SetValue(_createJaggedArray(elementType.GetElementType(), level + 1, lengths), i);
                }
            }
            return array;
        }
    }
}
