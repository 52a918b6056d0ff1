/*
 * Maps command types to string keys and back: a key is the type's full name minus the
 * ISocketCommand namespace and its dot, and lookup prepends that prefix and searches the
 * ISocketCommand assembly, caching per key. Verification resolves every concrete exported command
 * type through the kernel, so a missing binding shows up early.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ninject;

namespace ElneTia.Embedded.WebSocketDevice.Commands
{
    public static class SocketCommandTypesUtil
    {
        private static Type _baseType = typeof(ISocketCommand);
        private static string _prefixToOmit = typeof(ISocketCommand).Namespace + ".";
        private static ConcurrentDictionary<string, Type> _cachedTypes = new ConcurrentDictionary<string, Type>();

        public static string GetTypeKey(Type type)
        {
            // For example, with ISocketCommand in namespace N, type
            // N.Session.ActivateDeviceSessionCommand gives key
            // Session.ActivateDeviceSessionCommand, and a type outside N throws.
            if (!type.FullName.StartsWith(_prefixToOmit))
                throw new Exception($"{nameof(SocketCommandTypesUtil)} rejected type {type.Name} since its in the wrong namespace.");
            return type.FullName.Substring(_prefixToOmit.Length);
        }

        public static string GetNamespacePartOfKey(Type type)
        {
            var typeKey = GetTypeKey(type);
            var index = typeKey.LastIndexOf(".");
            if (index == -1) return "";
            return typeKey.Substring(0, index);
        }

        public static Type GetType(string key)
        {
            // An unknown key yields null from Assembly.GetType, and that null is cached as well.
            return _cachedTypes.GetOrAdd(key, k => _baseType.Assembly.GetType(_prefixToOmit + k));
        }

        public static IEnumerable<Type> FindSocketCommandTypes()
        {
            var baseType = typeof(ISocketCommand);
            // Because the prefix ends in a dot, types declared directly in the base namespace fail
            // this filter, as do abstract types.
            return typeof(ISocketCommand).Assembly.GetExportedTypes()
                .Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract)
                .Where(t => t.Namespace.StartsWith(_prefixToOmit))
                .ToArray();
        }

        public static void VerifyAllTypesAreDeserializable(IKernel kernel)
        {
            foreach (var type in FindSocketCommandTypes())
            {
                kernel.Get(type);
            }
        }
    }
}
