// Stand-in for Xamarin.Mac's Foundation bindings (macOS only, not available here): plain managed
// versions of the members the device code calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    public class NSObject
    {
    }

    public class NSString : NSObject
    {
        private readonly string _value;

        public NSString(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;

        public override bool Equals(object obj) => obj is NSString other && other._value == _value;

        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
    }

    public class NSData : NSObject, IEnumerable<byte>
    {
        private readonly byte[] _bytes;

        private NSData(byte[] bytes)
        {
            _bytes = bytes;
        }

        public static NSData FromArray(byte[] buffer) => new NSData((byte[])buffer.Clone());

        public nuint Length => (nuint)_bytes.Length;

        public byte[] ToArray() => (byte[])_bytes.Clone();

        public IEnumerator<byte> GetEnumerator() => ((IEnumerable<byte>)_bytes).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class NSNumber : NSObject
    {
        private readonly long _value;

        public NSNumber(long value)
        {
            _value = value;
        }

        public sbyte SByteValue => unchecked((sbyte)_value);
    }

    public class NSArray : NSObject
    {
        private readonly NSObject[] _items;

        public NSArray(params NSObject[] items)
        {
            _items = items;
        }

        public static T[] FromArray<T>(NSArray array) where T : NSObject => array?._items.OfType<T>().ToArray();
    }

    public class NSDictionary : NSObject
    {
        private readonly Dictionary<NSObject, NSObject> _items = new Dictionary<NSObject, NSObject>();

        public NSObject this[NSObject key]
        {
            get => _items.TryGetValue(key, out var value) ? value : null;
            set => _items[key] = value;
        }
    }

    public class NSUuid : NSObject
    {
        private readonly Guid _guid;

        public NSUuid(Guid guid)
        {
            _guid = guid;
        }

        /// <summary>
        /// Uses Guid.ToByteArray, which stores the first three fields low byte first. NSUUID gives
        /// its bytes in RFC 4122 order, so the first eight bytes differ between the two.
        /// </summary>
        public byte[] GetBytes() => _guid.ToByteArray();
    }

    public class NSError : NSObject
    {
        public NSError(NSString domain, nint code)
        {
            Domain = domain;
            Code = code;
        }

        public NSString Domain { get; }

        public nint Code { get; }

        public override string ToString() => $"Error Domain={Domain} Code={Code}";
    }

    public class NSErrorEventArgs : EventArgs
    {
        public NSErrorEventArgs(NSError error)
        {
            Error = error;
        }

        public NSError Error { get; }
    }

    public class NSProcessInfo : NSObject
    {
        public static NSProcessInfo ProcessInfo { get; } = new NSProcessInfo();

        /// <summary>
        /// Returns the .NET runtime's OS version text, not the string that macOS's own process info
        /// gives.
        /// </summary>
        public string OperatingSystemVersionString => Environment.OSVersion.VersionString;
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}
