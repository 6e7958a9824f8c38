/*
 * Delegate for connection events, plus a read-or-write action enum.
 */
namespace Configurator.HardWorks
{
	public delegate void ConnectionEventHandler(object sender, ConnectionEventArgs e);

	public enum EAction { READ, WRITE }
}
