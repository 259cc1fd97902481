namespace LibSolviZo.Models;

/// <summary>
/// Network commands as the frame trace names them: the connect handshake, its answer (which
/// carries the peer's timing values) and the NACK that carries an error.
/// </summary>
internal enum NetworkCommands
{
    Handshake = 0xC0,
    Echo_Ans = 0xC1,
    User_Ctr = 0xDF
}
