/*
 * Visibility flags, accumulated exposure time and ids that exposure measurement reads and resets.
 */
namespace BelbeTia.AnalyticsServer
{
	public interface IMeasuredAd
	{
		string InventoryId{get;set;}
		string AssignmentId{get;set;}
		float ExposureTime{get;set;}
		bool IsVisible{get;}
		bool PreviouslyVisible{get;set;}
		bool ContentUpdated{get;set;}
		
		
		
	}
}
