/*
 * Wraps a native TS_BLUETOOTHDEVICE record so a Bluetooth device's address and name can be read
 * and set through properties. The internal constructor wraps a record from the native layer, and
 * ToNative builds a fresh record to hand back.
 */
namespace Brimeto.SCS900.Driver.Instrument
{
	public class BluetoothDevice
	{
		internal InstrumentAPIWrapper.TS_BLUETOOTHDEVICE nativeDevice;

		public ulong Address
		{
			get
			{
				return this.nativeDevice.address;
			}
			set
			{
				this.nativeDevice.address = value;
			}
		}

		public string Name
		{
			get
			{
				return this.nativeDevice.name;
			}
			set
			{
				this.nativeDevice.name = value;
			}
		}

		public BluetoothDevice()
		{
		}

		internal BluetoothDevice(InstrumentAPIWrapper.TS_BLUETOOTHDEVICE wrappedBluetoothDevice)
		{
			this.nativeDevice = wrappedBluetoothDevice;
		}

		internal InstrumentAPIWrapper.TS_BLUETOOTHDEVICE ToNative()
		{
			// Starting from default means any struct field not copied below is zero or null in the
			// result.
			InstrumentAPIWrapper.TS_BLUETOOTHDEVICE result = default(InstrumentAPIWrapper.TS_BLUETOOTHDEVICE);
			result.name = this.Name;
			result.address = this.Address;
			return result;
		}
	}
}
