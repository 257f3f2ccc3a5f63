namespace CalteTro {
	/// <summary>
	/// Gives the device's details as "key=value;key=value".
	/// </summary>
	public interface IDeviceInfoProvider {
		string GetDeviceInfo();
	}
}
