/*
 * Holds a latitude, longitude and accuracy triple that can be written to and read back from a
 * session stream. It also exposes static entry points that act on an instance identified by a GC
 * handle. WriteTo and LoadFrom must stay in step on field order and types. Each entry point
 * resolves the instance handle through GCHandledObjects, casts it to GeoPosition, and reads any
 * argument from the first slot of the args pointer.
 */
using System;
using WinRTBridge;

namespace Analytics
{
	internal class GeoPosition : ISessionListener
	{
		private double latitude;
		private double longitude;
		private float accuracy;
		public GeoPosition()
		{
		}
		public GeoPosition(double latitudeValue, double longitudeValue, float accuracyValue)
		{
			this.Latitude = latitudeValue;
			this.Longitude = longitudeValue;
			this.Accuracy = accuracyValue;
		}
		public double Latitude
		{
			get
			{
				return this.latitude;
			}
			set
			{
				this.latitude = value;
			}
		}
		public double Longitude
		{
			get
			{
				return this.longitude;
			}
			set
			{
				this.longitude = value;
			}
		}
		public float Accuracy
		{
			get
			{
				return this.accuracy;
			}
			set
			{
				this.accuracy = value;
			}
		}
		public void LoadFrom(BinarySessionReader reader)
		{
			// Fields are read in the same order WriteTo writes them: two doubles, then a
			// float. Changing either side alone shifts every later field in the stream.
			this.Latitude = reader.ReadDouble();
			this.Longitude = reader.ReadDouble();
			this.Accuracy = reader.ReadFloat();
		}
		/// <summary>
		/// The writer overload is picked by static type, so the stream layout depends on Latitude
		/// and Longitude staying double and Accuracy staying float.
		/// </summary>
		public void WriteTo(IDataWriter writer)
		{
			writer.Write(this.Latitude);
			writer.Write(this.Longitude);
			writer.Write(this.Accuracy);
		}
		/// <summary>
		/// Ignores its pointer argument and leaves all three fields at zero, the same as the
		/// parameterless constructor.
		/// </summary>
		protected internal GeoPosition(UIntPtr dummy)
		{
		}
		/// <summary>
		/// The first args slot holds a GC handle to the writer, not the writer itself. This and the
		/// setter entry points return -1, while the getter returns a handle to the value.
		/// </summary>
		public static unsafe long SerializeNative(long instance, long* args)
		{
			((GeoPosition)(GCHandledObjects.GCHandleToObject(instance))).WriteTo((IDataWriter)(GCHandledObjects.GCHandleToObject(*args)));
			return -1;
		}
		public static unsafe long DeserializeNative(long instance, long* args)
		{
			((GeoPosition)(GCHandledObjects.GCHandleToObject(instance))).LoadFrom((BinarySessionReader)(GCHandledObjects.GCHandleToObject(*args)));
			return -1;
		}
		public static unsafe long GetAccuracyNative(long instance, long* args)
		{
			return GCHandledObjects.ObjectToGCHandle(((GeoPosition)(GCHandledObjects.GCHandleToObject(instance))).Accuracy);
		}
		/// <summary>
		/// Reads the first argument slot as a raw float rather than as a handle, whereas the
		/// latitude and longitude setters read it as a double.
		/// </summary>
		public static unsafe long SetAccuracyNative(long instance, long* args)
		{
			((GeoPosition)(GCHandledObjects.GCHandleToObject(instance))).Accuracy = *(float*)args;
			return -1;
		}
		public static unsafe long SetLatitudeNative(long instance, long* args)
		{
			((GeoPosition)(GCHandledObjects.GCHandleToObject(instance))).Latitude = *(double*)args;
			return -1;
		}
		public static unsafe long SetLongitudeNative(long instance, long* args)
		{
			((GeoPosition)(GCHandledObjects.GCHandleToObject(instance))).Longitude = *(double*)args;
			return -1;
		}
	}
}
