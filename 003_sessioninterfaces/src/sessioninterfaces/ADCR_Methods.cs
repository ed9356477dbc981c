/*
 * Holds one process-wide static flag, false until some caller sets it.
 */
namespace sessioninterfaces
{
	public class ADCR_Methods
	{
		public static bool AllreadyWasCheckedAudit;
	}
}
