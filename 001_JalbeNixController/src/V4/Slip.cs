/*
 * Implements SLIP framing over caller-supplied byte read and write delegates. ReadPackage decodes
 * at most one incoming byte per call and builds up a frame until an END byte arrives.
 * AppendUnslipped and the other Append methods escape outgoing bytes so that END and ESC never
 * appear raw. GetNextCharToSend is a separate byte pump that passes through the read delegate's
 * already-escaped bytes. When no byte is ready, it emits ESC followed by ESC_SKIP as filler, which
 * the decoder drops.
 */
using System;
using System.IO;
using System.Linq;

namespace JalbeNix.Controller.V4
{
    public class Slip
    {
        private const byte END_CHAR = 0xC0;
        private const byte ESC_CHAR = 0xDB;
        private const byte ESC_END = 0xDC;
        private const byte ESC_ESC = 0xDD;
        private const byte ESC_SKIP = 0xDE;

        /// <summary>
        /// Delegates that move one byte at a time. ReadChar returns false when no byte is available
        /// and feeds both decoding and the send pump.
        /// </summary>
        private ReadChar m_ReadChar;
        private WriteChar m_WriteChar;

        private enum SLIPWriteStates
        {
            SLIP_SEND_NORMAL = 0,
            SLIP_SEND_SKIP,
            SLIP_SEND_ESCAPE,
            SLIP_WAITING_FOR_ESCAPED_CHAR
        };

        private enum SLIPReadStates
        {
            SLIP_RECEIVE_NORMAL = 0,
            SLIP_RECEIVE_ESC
        }


        private SLIPWriteStates m_WriteState;

        private SLIPReadStates m_ReadState;

        /// <summary>
        /// Null until the first byte is read; after that it holds the frame being decoded.
        /// </summary>
        private MemoryStream m_Data;

        public Slip(ReadChar reader, WriteChar writer)
        {
            this.m_WriteChar = writer;
            this.m_ReadChar = reader;
        }

        /// <summary>
        /// Returns an empty array for every call that doesn't complete a frame. On END it returns
        /// the bytes gathered so far and starts a new buffer. Back-to-back END bytes therefore
        /// return empty, which FromArray rejects as too short.
        /// </summary>
        public byte[] ReadPackage()
        {

            if (this.m_ReadChar(out byte val))
            {
                // The very first byte read only creates the buffer and is never stored, whether or
                // not it is END.
                if (val == END_CHAR || this.m_Data == null)
                {
                    var return_val = this.m_Data;
                    this.m_ReadState = SLIPReadStates.SLIP_RECEIVE_NORMAL;
                    this.m_Data = new MemoryStream();
                    return return_val == null ? Array.Empty<byte>() : return_val.ToArray();
                }
                else if (this.m_ReadState == SLIPReadStates.SLIP_RECEIVE_ESC)
                {
                    // After ESC, only ESC_END and ESC_ESC produce a byte. ESC_SKIP and any other
                    // value are dropped.
                    this.m_ReadState = SLIPReadStates.SLIP_RECEIVE_NORMAL;
                    if (val == ESC_END)
                    {
                        this.m_Data.WriteByte(END_CHAR);
                    }
                    else if (val == ESC_ESC)
                    {
                        this.m_Data.WriteByte(ESC_CHAR);
                    }
                    else if (val == ESC_SKIP)
                    {
                        // skip
                    }
                } 
                else if (val == ESC_CHAR)
                {
                    this.m_ReadState = SLIPReadStates.SLIP_RECEIVE_ESC;
                }
                else
                {
                    this.m_Data.WriteByte(val);
                }
            }

            return Array.Empty<byte>();
        }

        /// <summary>
        /// Writes the first size bytes of pSrc as one complete frame.
        /// </summary>
        public void WritePackage(byte[] pSrc, byte size)
        {
            this.m_WriteChar(END_CHAR);
            this.AppendUnslipped(pSrc, 0, size);
            this.m_WriteChar(END_CHAR);
        }
        /// <summary>
        /// Escapes END and ESC so they never appear raw inside a frame.
        /// </summary>
        public void AppendUnslipped(byte[] pSrc, int startIndex, int count)
        {
            for (int i = startIndex; i < startIndex + count; i++)
            {
                if (pSrc[i] == ESC_CHAR)
                {
                    this.m_WriteChar(ESC_CHAR);
                    this.m_WriteChar(ESC_ESC);
                }
                else if (pSrc[i] == END_CHAR)
                {
                    this.m_WriteChar(ESC_CHAR);
                    this.m_WriteChar(ESC_END);
                }
                else
                {
                    this.m_WriteChar(pSrc[i]);
                }
            }
        }

        public void AppendStartStop()
        {
            this.m_WriteChar(END_CHAR);
        }
        /// <summary>
        /// Escapes a single byte by the same rules as AppendUnslipped.
        /// </summary>
        public void AppendUnslippedCharacter(byte data)
        {

            if (data == ESC_CHAR)
            {
                this.m_WriteChar(ESC_CHAR);
                this.m_WriteChar(ESC_ESC);
            }
            else if (data == END_CHAR)
            {
                this.m_WriteChar(ESC_CHAR);
                this.m_WriteChar(ESC_END);
            }
            else
            {
                this.m_WriteChar(data);
            }
        }

        public byte GetNextCharToSend()
        {
            switch(this.m_WriteState)
            {
                case SLIPWriteStates.SLIP_SEND_NORMAL:
                    if (this.m_ReadChar(out byte val))
                    {
                        if (val == ESC_CHAR)
                        {
                            this.m_WriteState = SLIPWriteStates.SLIP_WAITING_FOR_ESCAPED_CHAR;
                        }
                        return val;
                    }
                    // No byte is ready, so the pump sends ESC and then ESC_SKIP as filler, which
                    // the receiving decoder discards.
                    this.m_WriteState = SLIPWriteStates.SLIP_SEND_SKIP;
                    return ESC_CHAR;
                case SLIPWriteStates.SLIP_WAITING_FOR_ESCAPED_CHAR:
                    if (this.m_ReadChar(out byte escapedVal))
                    {
                        this.m_WriteState = SLIPWriteStates.SLIP_SEND_NORMAL;
                        return escapedVal;
                    }
                    // The read stalled mid-escape. ESC_SKIP ends this escape as filler, and the
                    // following ESC reopens it, so the real escaped byte still arrives after an
                    // ESC.
                    this.m_WriteState = SLIPWriteStates.SLIP_SEND_ESCAPE;
                    return ESC_SKIP;
                case SLIPWriteStates.SLIP_SEND_ESCAPE:
                    this.m_WriteState = SLIPWriteStates.SLIP_WAITING_FOR_ESCAPED_CHAR;
                    return ESC_CHAR;
                case SLIPWriteStates.SLIP_SEND_SKIP:
                    this.m_WriteState = SLIPWriteStates.SLIP_SEND_NORMAL;
                    return ESC_SKIP;
                default:
                    return END_CHAR;             
            }
        }
    }
}
