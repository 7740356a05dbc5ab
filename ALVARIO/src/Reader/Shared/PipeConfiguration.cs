/*
 * Provides the pipe name as a single shared constant.
 */
namespace ALVARIO.Reader.Shared
{
	internal class PipeConfiguration
	{
		public const string PIPE_NAME = "ALVARIOPipe";
    }

}
