/*
 * Makes a deep copy of an object graph by reflection. DeepClone is the extension entry point and
 * passes the object to CloneProcedure, which recurses through it. Primitives, enums and strings
 * come back as the same instance. Arrays are rebuilt element by element. Any other class or struct
 * is created anew, and its instance fields are copied one by one through the same recursion.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CAMV2.Core.XMLRecord
{
    public static class DeepCloneHelper
    {
        //使用泛型型別，將<T>參數傳入DeepClone方法之中
        //優點:不需要把整個操作物件dynamic化
        public static T DeepClone<T>(this T obj)
        {
            if (obj == null) // null 值
                return obj;
            
            // The cast holds because CloneProcedure returns either the input itself or a new
            // object of the same runtime type.
            return (T)CloneProcedure(obj);
        }

        private static object CloneProcedure(object obj) 
        {
            if (obj == null)
                return null;

            // 取得型別物件
            Type objType = obj.GetType();

            // 基本數值型別
            if (objType.IsPrimitive || objType.IsEnum || objType == typeof(string))
                return obj;

            // 陣列型別
            if (objType.IsArray)
            {
                // The copy keeps the runtime element type, so an object[] holding strings is
                // rebuilt as an object[].
                Type itemType = objType.GetElementType();
                Array arrayObj = obj as Array;
                Array newArray = Array.CreateInstance(itemType, arrayObj.Length);

                for (int i = 0; i < arrayObj.Length; i++)
                {
                    newArray.SetValue(CloneProcedure(arrayObj.GetValue(i)), i);
                }

                return newArray;
            }

            // 類別和結構類別
            if (objType.IsClass || objType.IsValueType)
            {
                // For a class, Activator.CreateInstance needs a public parameterless constructor.
                // Source fields that are null are not written, so they keep whatever value this
                // constructor set.
                object newObject = Activator.CreateInstance(obj.GetType());

                // The fields declared on this runtime type and on each of its base classes, private
                // ones included.
                List<FieldInfo> fieldList = new List<FieldInfo>();
                for (Type type = objType; type != null; type = type.BaseType)
                    fieldList.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly));

                foreach (var field in fieldList)
                {
                    object fieldValue = field.GetValue(obj);

                    if (fieldValue != null)
                    {
                        field.SetValue(newObject, CloneProcedure(fieldValue));
                    }
                }

                return newObject;
            }

            // 其他型別都丟出相關例外...
            throw new ArgumentException("The object is unknown type");
        }
    }
}
