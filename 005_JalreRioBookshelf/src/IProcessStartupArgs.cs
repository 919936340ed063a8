using System.ServiceModel;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Service for processing startup args.
	/// </summary>
	[ServiceContract]
	public interface IProcessStartupArgs
	{
		/// <summary>
		/// WCF contract for passing command-line arguments to the running instance.
		/// </summary>
		[OperationContract]
		void ProcessStartupArgs(string[] args);
	}
}
