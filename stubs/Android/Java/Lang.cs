// Stand-in for the Android host (Mono.Android): Java.Lang base types as the app uses them.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IJavaObject
	{
		public Object()
		{
		}

		/// <summary>
		/// Both arguments are ignored and no Java peer is bound, unlike Mono.Android, where this
		/// constructor takes over the given JNI handle.
		/// </summary>
		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Empty in this stub, so disposing releases nothing; in Mono.Android it drops the object's
		/// reference to its Java peer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		public static implicit operator Object(string value) => value == null ? null : new String(value);
		public static implicit operator Object(int value) => new Integer(value);
		public static implicit operator Object(bool value) => new Boolean(value);
		public static explicit operator int(Object value) => ((Integer)value).IntValue();
		public static explicit operator bool(Object value) => ((Boolean)value).BooleanValue();
	}

	/// <summary>Holder of a .NET value inside a Java.Lang.Object (what Xamarin's value wrappers are); Convert.ToXxx works on it as on Xamarin's Java.Lang.Integer.</summary>
	public abstract class ValueObject<T> : Object, IConvertible where T : IConvertible
	{
		protected readonly T value;

		protected ValueObject(T value)
		{
			this.value = value;
		}

		public override string ToString() => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		public override bool Equals(object obj) => obj is ValueObject<T> other && Equals(value, other.value);
		public override int GetHashCode() => value?.GetHashCode() ?? 0;

		public TypeCode GetTypeCode() => value.GetTypeCode();
		public bool ToBoolean(IFormatProvider provider) => value.ToBoolean(provider);
		public byte ToByte(IFormatProvider provider) => value.ToByte(provider);
		public char ToChar(IFormatProvider provider) => value.ToChar(provider);
		public DateTime ToDateTime(IFormatProvider provider) => value.ToDateTime(provider);
		public decimal ToDecimal(IFormatProvider provider) => value.ToDecimal(provider);
		public double ToDouble(IFormatProvider provider) => value.ToDouble(provider);
		public short ToInt16(IFormatProvider provider) => value.ToInt16(provider);
		public int ToInt32(IFormatProvider provider) => value.ToInt32(provider);
		public long ToInt64(IFormatProvider provider) => value.ToInt64(provider);
		public sbyte ToSByte(IFormatProvider provider) => value.ToSByte(provider);
		public float ToSingle(IFormatProvider provider) => value.ToSingle(provider);
		public string ToString(IFormatProvider provider) => value.ToString(provider);
		public object ToType(Type conversionType, IFormatProvider provider) => value.ToType(conversionType, provider);
		public ushort ToUInt16(IFormatProvider provider) => value.ToUInt16(provider);
		public uint ToUInt32(IFormatProvider provider) => value.ToUInt32(provider);
		public ulong ToUInt64(IFormatProvider provider) => value.ToUInt64(provider);
	}

	public sealed class String : ValueObject<string>, ICharSequence
	{
		public String(string value) : base(value)
		{
		}

		public override string ToString() => value;
	}

	public sealed class Integer : ValueObject<int>
	{
		public Integer(int value) : base(value)
		{
		}

		public int IntValue() => value;
		public static Integer ValueOf(int value) => new Integer(value);
	}

	public sealed class Boolean : ValueObject<bool>
	{
		public static readonly Boolean True = new Boolean(true);
		public static readonly Boolean False = new Boolean(false);

		public Boolean(bool value) : base(value)
		{
		}

		public bool BooleanValue() => value;
		public override string ToString() => value ? "true" : "false";
	}

	public interface ICharSequence
	{
	}

	public sealed class Class : Object
	{
	}

	/// <summary>
	/// Derives straight from System.Exception here, whereas Mono.Android derives it from
	/// Java.Lang.Throwable; ClassCastException likewise skips RuntimeException.
	/// </summary>
	public class Exception : System.Exception
	{
		public Exception(string message) : base(message)
		{
		}
	}

	public class ClassCastException : Exception
	{
		public ClassCastException(string message) : base(message)
		{
		}
	}
}
