/*
 * Splits a raw socket buffer into framed Wi-Fi messages, unescapes each one, checks its CRC and
 * protocol version, and builds command objects for the frames that pass. A frame runs from a
 * BaseCommand.InicioTrama byte to a FinTrama byte, and a CambioValor byte means the next byte was
 * XORed with 32. A rejected frame gets an error command (ErrorLongitud, ErrorCRC, ErrorComando or
 * ErrorVersion) sent back on the same socket, and it is left out of the result. GetCommand matches
 * the code at offset 9 of the unescaped frame against a prototype table and lets a fresh instance
 * parse it. An exception is reported to App Center Crashes, and the commands collected up to that
 * point are returned.
 */
using System;
using System.Collections.Generic;
using ZaldaNex.com.commands.wifi;
using ZaldaNex.com.utils;
using ZaldaNex.gq.socket;
using Microsoft.AppCenter.Crashes;

namespace ZaldaNex.com.commands
{
    public static class WifiMessageManager
    {
        /// <summary>
        /// Several frames can arrive in one buffer, and each valid one adds a command in buffer
        /// order. No state is kept between calls, so a frame split across two buffers is lost.
        /// </summary>
        public static List<BaseCommand> ProcessMessage(ISocketConnection socket, byte[] buffer)
        {
            List<BaseCommand> comandos_temp = new List<BaseCommand>();
            try
            {
                int pos = 0;
                while (pos < buffer.Length)
                {
                    int start = pos;
                    int end = 0;
                    // Bytes outside a frame do not match this test and are skipped one at a time
                    // by the increment at the bottom of the loop.
                    if (buffer[start] == BaseCommand.InicioTrama)
                    {
                        List<byte> mainBufferList = new List<byte>();
                        pos++;
                        // Gathers the unescaped body until an end marker or a new start marker.
                        // The markers themselves are never added to mainBufferList.
                        for (; pos < buffer.Length; pos++)
                        {
                            end = pos;
                            if (buffer[end] == BaseCommand.FinTrama || buffer[end] == BaseCommand.InicioTrama)
                            {
                                break;
                            }
                            else
                            {
                                byte valor = buffer[pos];
                                // Escape handling consumes the following byte as data without
                                // testing it for a marker. For example, 125 followed by 94 yields
                                // 94 ^ 32 = 126, a body byte equal to the start marker.
                                if (valor == BaseCommand.CambioValor)
                                {
                                    pos++;
                                    valor = (byte)(buffer[pos] ^ 32);
                                }
                                mainBufferList.Add(valor);
                            }
                        }

                        // A second start marker before an end marker abandons the partial frame.
                        // continue skips the increment, so the new marker is read next as the
                        // start of a frame. A frame with no end marker before the buffer runs out
                        // matches none of these branches and is dropped.
                        if (buffer[end] == BaseCommand.InicioTrama)
                        {
                            continue;
                        }
                        else if (buffer[end] == BaseCommand.FinTrama && mainBufferList.Count < 13)
                        {
                            // Too short for header, command and CRC: answered as a length error,
                            // and the frames after it are still read.
                            new ErrorLongitud().Response(socket);
                        }
                        else if (buffer[end] == BaseCommand.FinTrama)
                        {
                            // The minimum of 13 bytes is the header (version 2 + client 2 +
                            // product 1 + serial 4 + code 2 = 11) plus the 2-byte CRC.
                            byte[] mainBuffer = mainBufferList.ToArray();

                            BaseCommand command = null;
                            // The last two bytes are the CRC the sender computed. It must equal
                            // CRC16 over every preceding unescaped byte, the same range
                            // BaseCommand.WriteBytes checksums.
                            ushort serverChecksum = Utils.ToUInt16(mainBuffer, mainBuffer.Length - 2);
                            ushort versionMessage = Utils.ToUInt16(mainBuffer, 0);
                            ushort clientChecksum = CRC16.ComputeChecksum(Utils.SubArray(mainBuffer, 0, mainBuffer.Length - 2));
                            if (serverChecksum == clientChecksum)
                            {
                                command = GetCommand(mainBuffer);
                                if (command != null)
                                {
                                    // A version mismatch is answered with ErrorVersion and the
                                    // parsed command is discarded.
                                    if (command.VersionProtocol != versionMessage)
                                    {
                                        new ErrorVersion().Response(socket);
                                    }
                                    else
                                    {
                                        comandos_temp.Add(command);
                                    }
                                }
                                else
                                {
                                    // A valid CRC with a code that no prototype knows is answered
                                    // with ErrorComando.
                                    new ErrorComando().Response(socket);
                                }
                            }
                            else
                            {
                                new ErrorCRC().Response(socket);
                            }
                        }
                    }
                    // Moves past the end marker of the frame just handled, or past a byte that was
                    // not a start marker.
                    pos++;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return comandos_temp;
        }


        /// <summary>
        /// Expects a frame that is already unescaped and has no markers. The code at offset 9
        /// follows the version (2), client id (2), product (1) and serial number (4). Returns null
        /// when nothing matches; the first match wins, and each type needs a public parameterless
        /// constructor.
        /// </summary>
        public static BaseCommand GetCommand(byte[] dato)
        {
            ushort comando = Utils.ToUInt16(dato, 9);

            for (int i = 0; i < commands.Length; i++)
            {
                if (commands[i].Comando == comando)
                {
                    BaseCommand retorno = (BaseCommand)Activator.CreateInstance(commands[i].GetType());
                    retorno.ReadBytes(dato);
                    return retorno;
                }
            }

            return null;
        }

        /// <summary>
        /// Prototype table read only for Comando and type; the error commands listed here are also
        /// the ones sent back for rejected frames.
        /// </summary>
        private static BaseCommand[] commands = {
            new ErrorComando(),
            new ErrorCRC(),
            new ErrorLongitud(),
            new ErrorNumeroSerie(),
            new ErrorVersion(),
            new EscrituraAP_Password(),
            new EscrituraAP_SSID(),
            new EscrituraModo(),
            new EscrituraNumeroSerie(),
            new EscrituraSTA_Password(),
            new EscrituraSTA_SSID(),
            new EscrituraURL_1(),
            new EscrituraURL_2(),
            new EscrituraURL_Dinamico(),
            new LecturaAP_Password(),
            new LecturaAP_SSID(),
            new LecturaSTA_Password(),
            new LecturaSTA_SSID(),
            new LecturaURL_1(),
            new LecturaURL_2(),
            new LecturaURL_Dinamico(),
            new LecturaVersion(),
            new PlacaOnline()
        };
    }
}
