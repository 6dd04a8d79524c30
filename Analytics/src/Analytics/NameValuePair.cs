/*
 * Holds a name string and a value string that are serialized to and restored from a session
 * stream, Name first. It also exposes static entry points that act on an instance identified by a
 * GC handle. Getters return the string through a new GC handle. Setters take a pointer to a UTF-16
 * string from the first argument slot and build a managed string from it with
 * Marshal.PtrToStringUni.
 */
using System;
using System.Runtime.InteropServices;
using WinRTBridge;

namespace Analytics
{
	internal class NameValuePair : ISessionListener
	{
		private string name;
		private string value;
		/// <summary>
		/// Both strings start null and stay null until set or loaded, so WriteTo may pass null to
		/// the writer.
		/// </summary>
		public NameValuePair()
		{
			this.Name = null;
			this.Value = null;
		}
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		public string Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}
		public void LoadFrom(BinarySessionReader reader)
		{
			// Name is read before Value, matching the write order in WriteTo; swapping
			// either side alone swaps the two strings.
			this.Name = reader.ReadString();
			this.Value = reader.ReadString();
		}
		/// <summary>
		/// Writes Name and then Value, the order that LoadFrom depends on.
		/// </summary>
		public void WriteTo(IDataWriter writer)
		{
			writer.Write(this.Name);
			writer.Write(this.Value);
		}
		protected internal NameValuePair(UIntPtr dummy)
		{
		}
		/// <summary>
		/// The first args slot is a GC handle to the writer, resolved before the call. The -1
		/// return carries no data.
		/// </summary>
		public static unsafe long SerializeNative(long instance, long* args)
		{
			((NameValuePair)(GCHandledObjects.GCHandleToObject(instance))).WriteTo((IDataWriter)(GCHandledObjects.GCHandleToObject(*args)));
			return -1;
		}
		public static unsafe long DeserializeNative(long instance, long* args)
		{
			((NameValuePair)(GCHandledObjects.GCHandleToObject(instance))).LoadFrom((BinarySessionReader)(GCHandledObjects.GCHandleToObject(*args)));
			return -1;
		}
		public static unsafe long GetNameNative(long instance, long* args)
		{
			return GCHandledObjects.ObjectToGCHandle(((NameValuePair)(GCHandledObjects.GCHandleToObject(instance))).Name);
		}
		public static unsafe long GetValueNative(long instance, long* args)
		{
			return GCHandledObjects.ObjectToGCHandle(((NameValuePair)(GCHandledObjects.GCHandleToObject(instance))).Value);
		}
		/// <summary>
		/// A zero pointer in the first slot yields a null Name, because PtrToStringUni returns null
		/// for IntPtr.Zero. Otherwise the text is read up to the first null character.
		/// </summary>
		public static unsafe long SetNameNative(long instance, long* args)
		{
			((NameValuePair)(GCHandledObjects.GCHandleToObject(instance))).Name = Marshal.PtrToStringUni(*(IntPtr*)args);
			return -1;
		}
		public static unsafe long SetValueNative(long instance, long* args)
		{
			((NameValuePair)(GCHandledObjects.GCHandleToObject(instance))).Value = Marshal.PtrToStringUni(*(IntPtr*)args);
			return -1;
		}
	}
}
