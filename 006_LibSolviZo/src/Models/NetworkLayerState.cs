/*
 * Network layer connection states, numbered 0 to 4 in declaration order.
 */
namespace LibSolviZo.Models;

internal enum NetworkLayerState
{
     STATE_IDLE,
     STATE_CONN_REQ,
     STATE_CONNECTED,
     STATE_BUSY,
     STATE_WAIT
}
