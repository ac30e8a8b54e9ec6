/*
 * Allows deserialization only for a fixed list of types, matched by full type name with the
 * assembly name ignored. The first match is returned, and any other name throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using ESBasic.Collections;

namespace ESFramework.Demos.Core
{
    /// <summary>
    /// 反序列化收到的TextChatContract时只认它及其字段所用的类型；其它类型抛出SerializationException.
    /// </summary>
    internal sealed class TextChatContractBinder : SerializationBinder
    {
        /// <summary>
        /// The default int comparer is listed through an instance, because its concrete class can't
        /// be named with typeof.
        /// </summary>
        private static readonly Type[] allowedTypes =
        {
            typeof(TextChatContract), typeof(Font), typeof(FontStyle), typeof(GraphicsUnit), typeof(Color),
            typeof(SortedArray<int, uint>), typeof(SortedList<int, uint>), Comparer<int>.Default.GetType()
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Array.Find(allowedTypes, allowed => allowed.FullName == typeName);
            if (type == null)
            {
                throw new SerializationException(typeName);
            }
            return type;
        }
    }
}
