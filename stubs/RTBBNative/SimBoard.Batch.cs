// Stand-in for the batch-command engine of the USB boards behind the native RTBridgeBoard core
// library: a script of commands is stored on the board and run against the same board's I2C, SPI
// and GPIO (the shared slave model, SimBoard.SpiTransfer, SimBoard.GpioPort*) when triggered.
// - Each command is stored with its encoded size: one opcode byte, its fields at the width of the
//   native call's parameters (byte 1, ushort 2, int/uint 4) and its data (and mask) bytes.
//   total_cmd_len is the sum of these sizes.
// - pc is a byte offset into that script: a command sits at the total_cmd_len read before it was
//   put, and branch and jump targets are such offsets (the script's end is a valid target too).
// - Batch memory: BatchMemSize bytes (boards-file key, default 4096), handed out from address 0 up
//   by AllocMemory. The script takes up to BatchCmdSize bytes (default 4096).
// - Time is simulated: delays and NOP loops (BatchNopUs microseconds a NOP, default 0.25) only
//   add to the run's clock, which TimeoutEnable watches; nothing is waited for.
// - A raw I2C write sends the register address as its first byte; a raw read goes on from the
//   slave's register pointer. A NACK stops the run only in a throwable command; each retry meets
//   the same slave, so it only adds its retry time.
// - A ReadUntilMatch that does not match at once never will (nothing else runs meanwhile): its
//   timeout passes and the run stops with RT_BB_BUS_TIMEOUT.
// - UnaryOp: 0 = NOT, 1 = INC, 2 = DEC on one memory byte. A GPIO read stores the port value as 4
//   bytes, low byte first.
// - GetStatus: 0 idle, 1 running (triggered while paused), 2 done, -1 stopped on an error (err).
//   pc then is the command that ended the run (Exit or the failing one), or total_cmd_len when the
//   run went past the last command.
using System;
using System.Collections.Generic;
using System.Globalization;

public partial class SimBoard
{
	public const int RT_BB_BUS_TIMEOUT = -14;
	public const int RT_BB_MEMORY_ACCESS_ERROR = -19;
	public const int RT_BB_NOMEM = -29;
	public const sbyte BATCH_IDLE = 0, BATCH_RUNNING = 1, BATCH_DONE = 2, BATCH_ERROR = -1;

	public enum BatchOp
	{
		TimeoutEnable, TimeoutDisable, I2CWriteFromData, I2CWriteFromMemory, I2CRead2Memory, HLI2CRead2Memory,
		WriteMemory, UpdateMemory, SpiRWFromData, SpiRWFromMemory, GpioSetValue, GpioSetDir, GpioReadValue2Memory,
		Beq, Bneq, Sbeq, Sbneq, SMov, Jump, Exit, DelayMs, NopLoop, UnaryOp, I2CReadUntilMatch, GpioReadUntilMatch
	}

	/// <summary>
	/// One stored command. The I2C commands start their fields with slave, bus, throwable, retry,
	/// retry us; the others are listed where NativeMethods.Batch.cs puts them.
	/// </summary>
	public class BatchCmd
	{
		public BatchOp Op;
		public int Pos;
		public long[] A;
		public byte[] Data, Mask;
	}

	public class BatchEngine
	{
		private const int MaxSteps = 1000000;
		private readonly SimBoard b;
		public readonly List<BatchCmd> Cmds = new List<BatchCmd>();
		public readonly byte[] Mem;
		public readonly double NopUs;
		public int Total, NextFree;
		public uint Pc;
		public sbyte Err, Status = BATCH_IDLE;
		public bool Paused;
		private double t, deadline;
		private bool deadlineThrows;
		private int sreg, next;

		public BatchEngine(SimBoard b)
		{
			this.b = b;
			Mem = new byte[b.GetInt("BatchMemSize", 4096)];
			NopUs = double.Parse(b.Get("BatchNopUs", "0.25"), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// 0 when len bytes from adr lie in batch memory (len at least 1).
		/// </summary>
		public int Range(long adr, long len)
		{
			return len > 0 && adr + len <= Mem.Length ? RT_BB_SUCCESS : RT_BB_MEMORY_ACCESS_ERROR;
		}

		public int Add(BatchOp op, int fieldBytes, byte[] data, byte[] mask, params long[] a)
		{
			int size = 1 + fieldBytes + (data?.Length ?? 0) + (mask?.Length ?? 0);
			if (Total + size > b.GetInt("BatchCmdSize", 4096))
				return RT_BB_BUFFER_OVERFLOW;
			Cmds.Add(new BatchCmd { Op = op, Pos = Total, A = a, Data = data, Mask = mask });
			Total += size;
			return RT_BB_SUCCESS;
		}

		public int Alloc(int len, out ushort adr)
		{
			adr = (ushort)NextFree;
			if (len <= 0)
				return RT_BB_BAD_PARAMETER;
			if (NextFree + len > Mem.Length)
				return RT_BB_NOMEM;
			NextFree += len;
			return RT_BB_SUCCESS;
		}

		public int Trigger()
		{
			if (Cmds.Count == 0)
				return RT_BB_NO_DATA;
			Status = BATCH_RUNNING;
			Err = 0;
			Pc = 0;
			if (!Paused)
				Run();
			return RT_BB_SUCCESS;
		}

		public void SetPause(bool pause)
		{
			Paused = pause;
			if (!pause && Status == BATCH_RUNNING)
				Run();
		}

		private void Run()
		{
			t = 0;
			deadline = -1;
			sreg = 0;
			for (int i = 0, steps = 0; i < Cmds.Count; i = next, steps++)
			{
				BatchCmd c = Cmds[i];
				Pc = (uint)c.Pos;
				next = i + 1;
				int rc = steps >= MaxSteps ? RT_BB_BUS_TIMEOUT : Step(c);
				// A timeout that does not throw ends the run quietly (rc 1).
				if (rc == 0 && deadline >= 0 && t > deadline)
					rc = deadlineThrows ? RT_BB_BUS_TIMEOUT : 1;
				if (rc != 0 || next < 0)
				{
					Err = (sbyte)Math.Min(rc, 0);
					Status = rc < 0 ? BATCH_ERROR : BATCH_DONE;
					return;
				}
			}
			Pc = (uint)Total;
			Status = BATCH_DONE;
		}

		private int Go(long pos)
		{
			next = pos == Total ? Cmds.Count : Cmds.FindIndex(x => x.Pos == pos);
			return next < 0 ? RT_BB_BAD_PARAMETER : RT_BB_SUCCESS;
		}

		private int I2C(long[] a, int cmd, int cmdLen, byte[] buf, long offset, long len, bool read)
		{
			int rc = b.Transfer((int)a[1], (int)a[0], cmd, cmdLen, buf, (int)offset, (int)len, read);
			if (rc != 0)
				t += a[3] * a[4];
			return a[2] != 0 ? rc : RT_BB_SUCCESS;
		}

		private int Spi(long bus, byte[] write, long rmem)
		{
			var read = new byte[write.Length];
			int rc = b.SpiTransfer((int)bus, 0, 0, write, read, write.Length);
			if (rc == 0)
				Array.Copy(read, 0, Mem, rmem, read.Length);
			return rc;
		}

		private int Step(BatchCmd c)
		{
			long[] a = c.A;
			int rc = RT_BB_SUCCESS, v;
			switch (c.Op)
			{
				case BatchOp.TimeoutEnable: // ms, throwable
					deadline = t + a[0] * 1000.0;
					deadlineThrows = a[1] != 0;
					break;
				case BatchOp.TimeoutDisable:
					deadline = -1;
					break;
				case BatchOp.I2CWriteFromData:
					return I2C(a, c.Data[0], 1, c.Data, 1, c.Data.Length - 1, false);
				case BatchOp.I2CWriteFromMemory: // ..., mem, len
					return I2C(a, Mem[a[5]], 1, Mem, a[5] + 1, a[6] - 1, false);
				case BatchOp.I2CRead2Memory: // ..., mem, len
					return I2C(a, 0, 0, Mem, a[5], a[6], true);
				case BatchOp.HLI2CRead2Memory: // ..., mem, len, reg, reg len
					return I2C(a, (int)a[7], (int)a[8], Mem, a[5], a[6], true);
				case BatchOp.WriteMemory: // mem
					Array.Copy(c.Data, 0, Mem, a[0], c.Data.Length);
					break;
				case BatchOp.UpdateMemory: // mem
					for (int k = 0; k < c.Data.Length; k++)
						Mem[a[0] + k] = (byte)(Mem[a[0] + k] & ~c.Mask[k] | c.Data[k] & c.Mask[k]);
					break;
				case BatchOp.SpiRWFromData: // bus, read mem
					return Spi(a[0], c.Data, a[1]);
				case BatchOp.SpiRWFromMemory: // bus, read mem, write mem, len
					var write = new byte[a[3]];
					Array.Copy(Mem, a[2], write, 0, write.Length);
					return Spi(a[0], write, a[1]);
				case BatchOp.GpioSetValue: // port, mask, value
					return b.GpioPortWrite((int)a[0], (int)a[1], (int)a[2]);
				case BatchOp.GpioSetDir: // port, mask, dir
					return b.GpioPortSetDir((int)a[0], (int)a[1], (int)a[2]);
				case BatchOp.GpioReadValue2Memory: // port, mem
					if ((rc = b.GpioPortRead((int)a[0], out v)) == 0)
						BitConverter.GetBytes(v).CopyTo(Mem, a[1]);
					break;
				case BatchOp.Beq: // mask, value, pc, mem
				case BatchOp.Bneq:
				case BatchOp.Sbeq: // mask, value, pc
				case BatchOp.Sbneq:
					v = c.Op <= BatchOp.Bneq ? Mem[a[3]] : sreg;
					if (((v & a[0]) == a[1]) == (c.Op == BatchOp.Beq || c.Op == BatchOp.Sbeq))
						return Go(a[2]);
					break;
				case BatchOp.SMov: // mem
					sreg = Mem[a[0]];
					break;
				case BatchOp.Jump: // pc
					return Go(a[0]);
				case BatchOp.Exit:
					next = -1;
					break;
				case BatchOp.DelayMs: // ms
					t += a[0] * 1000.0;
					break;
				case BatchOp.NopLoop: // count
					t += a[0] * NopUs;
					break;
				case BatchOp.UnaryOp: // mem, op
					v = Mem[a[0]];
					Mem[a[0]] = (byte)(a[1] == 0 ? ~v : a[1] == 1 ? v + 1 : v - 1);
					break;
				case BatchOp.I2CReadUntilMatch: // slave, bus, reg, reg len, timeout ms
					var got = new byte[c.Data.Length];
					rc = b.Transfer((int)a[1], (int)a[0], (int)a[2], (int)a[3], got, 0, got.Length, true);
					for (int k = 0; rc == 0 && k < got.Length; k++)
						if (((got[k] ^ c.Data[k]) & c.Mask[k]) != 0)
							rc = RT_BB_BUS_TIMEOUT;
					break;
				case BatchOp.GpioReadUntilMatch: // port, data, mask, timeout ms
					if ((rc = b.GpioPortRead((int)a[0], out v)) == 0 && ((v ^ a[1]) & a[2]) != 0)
						rc = RT_BB_BUS_TIMEOUT;
					break;
			}
			return rc;
		}
	}

	private BatchEngine batch;

	public BatchEngine Batch => batch ?? (batch = new BatchEngine(this));

	/// <summary>
	/// Drops the script, the memory and its allocations, and the run state.
	/// </summary>
	public void BatchReset()
	{
		batch = null;
	}
}
