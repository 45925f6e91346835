/*
 * Tests that a data set survives a round trip through a serialized buffer. Each test builds a
 * random 100-row data set with a string column and an integer column. It writes the set into an
 * AlfaSerializedDataSet, either with PutIntoBuffer or with AlfaDataSetBufferSerializer.Serialize
 * and a row threshold. It then rewinds the buffers and reads them into a fresh data set from Cntx,
 * sometimes only a slice of rows, with a callback that serves bytes from a separate rows buffer.
 * Failures are reported through the design tracer's WriteLogError instead of exceptions, so a
 * failing test still returns normally.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using QuanoLix;
using AlfaCore;
using ZendeLin;

namespace ITPlan.Test;

/// <summary>
/// Every test method is bound to the same script-handler event and takes the design helper only for
/// its tracer. Data sets are created through this.Cntx, which comes from the base class.
/// </summary>
[AlfaClass("ScriptHandler")]
public class AlfaDataSetSerializationTests : AlfaExecutable
{
	#region Overrides

	/// <summary>
	/// Whole-set round trip through PutIntoBuffer and GetFromBuffer. Only the restored row count is
	/// compared, not the values.
	/// </summary>
	[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
	public void CanSerializeInSolidBuffer(AlfaMMDesignHelper aHelper)
	{
		var t = aHelper.DesignManager.Tracer;

		var ds = MakeTestDs(DefaultRowsCount, this.Cntx.ModelSource);
		// The count is taken from the source set before serialization, so the check does not
		// depend on anything the buffer calls do to ds.
		var rowCount = ds.Count;

		using (var buf = new AlfaSerializedDataSet(ds))
		{
			ds.PutIntoBuffer(buf);
			// Rewinds the buffer so GetFromBuffer reads from the start of what was just written.
			buf.Seek(0, SeekOrigin.Begin);

			var ds2 = this.Cntx.CreateDataSet();

			ds2.GetFromBuffer(buf);
			if (rowCount != ds2.Count)
			{
				t.WriteLogError($"the expected rows count was {rowCount}, but {ds2.Count} observed");
			}
		}
	}

	[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
	public void CanTakePartialRowSetFromSolidBuffer(AlfaMMDesignHelper aHelper)
	{
		var t = aHelper.DesignManager.Tracer;

		var ds = MakeTestDs(DefaultRowsCount, this.Cntx.ModelSource);
		// Expected result is rows 2 to 6 (zero-based, five rows) flattened into one value list in
		// column order. ToList fixes the list before any buffer work happens.
		var targetValues = ds.Rows.Enumerate().Skip(2).Take(5).SelectMany(r => r.Values.Cast<AlfaValue>()).ToList();

		using (var buf = new AlfaSerializedDataSet(ds))
		{
			ds.PutIntoBuffer(buf);
			buf.Seek(0, SeekOrigin.Begin);

			var ds2 = this.Cntx.CreateDataSet();
			// Start 2 and count 5 select the slice. The null callback means no separate rows
			// buffer is supplied, so the rows must come from buf itself.
			AlfaDataSet.AlfaDataSetBufferSerializer.DeserializeDataSet(buf, ds2, 2, 5, null);

			var resultValues = ds2.Rows.Enumerate().SelectMany(r => r.Values.Cast<AlfaValue>());
			// Compares element by element with AlfaValue's default equality, so both row order and
			// column order must match.
			if (!resultValues.SequenceEqual(targetValues))
			{
				t.WriteLogError("subset of rows restored incorrectly");
			}
		}
	}

	[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
	public void CanSerializeRowToSeparateBuffer(AlfaMMDesignHelper aHelper)
	{
		var t = aHelper.DesignManager.Tracer;
		var ds = MakeTestDs(DefaultRowsCount, this.Cntx.ModelSource);

		var targetValues = ds.Rows.Enumerate().SelectMany(r => r.Values.Cast<AlfaValue>()).ToList();

		// Both usings dispose in reverse order: the serializer first, then buf.
		using (var buf = new AlfaSerializedDataSet(ds))
		using (var serializer = AlfaDataSet.AlfaDataSetBufferSerializer.Serialize(ds, buf, true, 10))
		{
			// Without a separate rows buffer the callback tests below would have nothing to read,
			// so the test logs and stops early.
			if (serializer.IsSingleBuffer)
			{
				t.WriteLogError("Second buffer has not been created.");
				return;
			}

			buf.Seek(0, SeekOrigin.Begin);
			var rbuf = serializer.RowsBuffer;
			// The rows buffer is rewound separately, because it is a different object from buf.
			rbuf.Seek(0, SeekOrigin.Begin);

			var ds2 = this.Cntx.CreateDataSet();
			// Null start and count ask for the whole set. The callback ignores the requested
			// offset and length and hands back the entire rows buffer as an array.
			AlfaDataSet.AlfaDataSetBufferSerializer.DeserializeDataSet(buf, ds2, null, null, (_, _) => rbuf.ToArray());

			if (!ds2.Rows.Enumerate().SelectMany(r => r.Values.Cast<AlfaValue>()).SequenceEqual(targetValues))
			{
				t.WriteLogError("Secondary rows buffer has been serialized incorrectly");
			}
		}
	}

	[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
	public void CanGetRowSubsetFromSeparateBufferFromOneSegment(AlfaMMDesignHelper aHelper)
	{
		var t = aHelper.DesignManager.Tracer;
		var ds = MakeTestDs(DefaultRowsCount, this.Cntx.ModelSource);

		var targetValues = ds.Rows.Enumerate().Skip(2).Take(5).SelectMany(r => r.Values.Cast<AlfaValue>()).ToList();

		using (var buf = new AlfaSerializedDataSet(ds))
		using (var serializer = AlfaDataSet.AlfaDataSetBufferSerializer.Serialize(ds, buf, true, 10))
		{
			if (serializer.IsSingleBuffer)
			{
				t.WriteLogError("Second buffer has not been created.");
				return;
			}

			buf.Seek(0, SeekOrigin.Begin);
			var rbuf = serializer.RowsBuffer;
			rbuf.Seek(0, SeekOrigin.Begin);

			var ds2 = this.Cntx.CreateDataSet();
			// Here the callback honours the requested range: it seeks rbuf to offset and returns
			// exactly count bytes. This checks that the offsets the deserializer computes for rows
			// 2 to 6 are correct.
			AlfaDataSet.AlfaDataSetBufferSerializer.DeserializeDataSet(buf, ds2, 2, 5, (offset, count) =>
			{
				rbuf.Seek(offset, SeekOrigin.Begin);
				return rbuf.GetBytes(count);
			});

			if (!ds2.Rows.Enumerate().SelectMany(r => r.Values.Cast<AlfaValue>()).SequenceEqual(targetValues))
			{
				t.WriteLogError("Secondary rows buffer has been restored incorrectly");
			}
		}
	}

	[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
	public void CanGetRowSubsetFromSeparateBufferFromMultipleSegments(AlfaMMDesignHelper aHelper)
	{
		var t = aHelper.DesignManager.Tracer;
		var ds = MakeTestDs(DefaultRowsCount, this.Cntx.ModelSource);

		// Rows 12 to 22 (zero-based), eleven rows, well past the 10-row threshold used below.
		var targetValues = ds.Rows.Enumerate().Skip(12).Take(11).SelectMany(r => r.Values.Cast<AlfaValue>()).ToList();

		using (var buf = new AlfaSerializedDataSet(ds))
		using (var serializer = AlfaDataSet.AlfaDataSetBufferSerializer.Serialize(ds, buf, true, 10))
		{
			if (serializer.IsSingleBuffer)
			{
				t.WriteLogError("Second buffer has not been created.");
				return;
			}

			buf.Seek(0, SeekOrigin.Begin);
			var rbuf = serializer.RowsBuffer;
			rbuf.Seek(0, SeekOrigin.Begin);

			var ds2 = this.Cntx.CreateDataSet();
			// Same seek-and-read callback; only the start and count differ from the one-segment
			// test.
			AlfaDataSet.AlfaDataSetBufferSerializer.DeserializeDataSet(buf, ds2, 12, 11, (offset, count) =>
			{
				rbuf.Seek(offset, SeekOrigin.Begin);
				return rbuf.GetBytes(count);
			});

			if (!ds2.Rows.Enumerate().SelectMany(r => r.Values.Cast<AlfaValue>()).SequenceEqual(targetValues))
			{
				t.WriteLogError("Secondary rows buffer has been restored incorrectly");
			}
		}
	}

	[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
	public void CanGetRowSubsetFromSeparateBufferOnSegmentBoundary(AlfaMMDesignHelper aHelper)
	{
		var t = aHelper.DesignManager.Tracer;
		var ds = MakeTestDs(DefaultRowsCount, this.Cntx.ModelSource);

		// Rows 10 to 29 (zero-based), twenty rows, starting exactly at a multiple of the threshold
		// 10.
		var targetValues = ds.Rows.Enumerate().Skip(10).Take(20).SelectMany(r => r.Values.Cast<AlfaValue>()).ToList();

		using (var buf = new AlfaSerializedDataSet(ds))
		using (var serializer = AlfaDataSet.AlfaDataSetBufferSerializer.Serialize(ds, buf, true, 10))
		{
			if (serializer.IsSingleBuffer)
			{
				t.WriteLogError("Second buffer has not been created.");
				return;
			}

			buf.Seek(0, SeekOrigin.Begin);
			var rbuf = serializer.RowsBuffer;
			rbuf.Seek(0, SeekOrigin.Begin);

			var ds2 = this.Cntx.CreateDataSet();
			AlfaDataSet.AlfaDataSetBufferSerializer.DeserializeDataSet(buf, ds2, 10, 20, (offset, count) =>
			{
				rbuf.Seek(offset, SeekOrigin.Begin);
				return rbuf.GetBytes(count);
			});

			if (!ds2.Rows.Enumerate().SelectMany(r => r.Values.Cast<AlfaValue>()).SequenceEqual(targetValues))
			{
				t.WriteLogError("Secondary rows buffer has been restored incorrectly");
			}
		}
	}

	[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
	public void CanGetRowSubsetFromSeparateBufferJustOneRow(AlfaMMDesignHelper aHelper)
	{
		var t = aHelper.DesignManager.Tracer;
		var ds = MakeTestDs(DefaultRowsCount, this.Cntx.ModelSource);

		// A single row, index 11.
		var targetValues = ds.Rows.Enumerate().Skip(11).Take(1).SelectMany(r => r.Values.Cast<AlfaValue>()).ToList();

		using (var buf = new AlfaSerializedDataSet(ds))
		using (var serializer = AlfaDataSet.AlfaDataSetBufferSerializer.Serialize(ds, buf, true, 10))
		{
			if (serializer.IsSingleBuffer)
			{
				t.WriteLogError("Second buffer has not been created.");
				return;
			}

			buf.Seek(0, SeekOrigin.Begin);
			var rbuf = serializer.RowsBuffer;
			rbuf.Seek(0, SeekOrigin.Begin);

			var ds2 = this.Cntx.CreateDataSet();
			AlfaDataSet.AlfaDataSetBufferSerializer.DeserializeDataSet(buf, ds2, 11, 1, (offset, count) =>
			{
				rbuf.Seek(offset, SeekOrigin.Begin);
				return rbuf.GetBytes(count);
			});

			if (!ds2.Rows.Enumerate().SelectMany(r => r.Values.Cast<AlfaValue>()).SequenceEqual(targetValues))
			{
				t.WriteLogError("Secondary rows buffer has been restored incorrectly");
			}
		}
	}

	[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
	public void CanGetRowSubsetFromSeparateBufferNoRows(AlfaMMDesignHelper aHelper)
	{
		var t = aHelper.DesignManager.Tracer;
		var ds = MakeTestDs(DefaultRowsCount, this.Cntx.ModelSource);

		using (var buf = new AlfaSerializedDataSet(ds))
		using (var serializer = AlfaDataSet.AlfaDataSetBufferSerializer.Serialize(ds, buf, true, 10))
		{
			if (serializer.IsSingleBuffer)
			{
				t.WriteLogError("Second buffer has not been created.");
				return;
			}

			buf.Seek(0, SeekOrigin.Begin);
			var rbuf = serializer.RowsBuffer;
			rbuf.Seek(0, SeekOrigin.Begin);

			var ds2 = this.Cntx.CreateDataSet();
			// Count 0 with a valid start. Success is judged only by ds2 ending up with no rows,
			// since there are no values to compare.
			AlfaDataSet.AlfaDataSetBufferSerializer.DeserializeDataSet(buf, ds2, 11, 0, (offset, count) =>
			{
				rbuf.Seek(offset, SeekOrigin.Begin);
				return rbuf.GetBytes(count);
			});

			if (ds2.Count != 0)
			{
				t.WriteLogError("Secondary rows buffer has been restored incorrectly");
			}
		}
	}

	[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
	public void CanGetRowSubsetFromSeparateBufferWholeSet(AlfaMMDesignHelper aHelper)
	{
		var t = aHelper.DesignManager.Tracer;
		var ds = MakeTestDs(DefaultRowsCount, this.Cntx.ModelSource);

		// Skip(0).Take(100) is the whole set, so the expected list equals every value of ds.
		var targetValues = ds.Rows.Enumerate().Skip(0).Take(DefaultRowsCount).SelectMany(r => r.Values.Cast<AlfaValue>()).ToList();

		using (var buf = new AlfaSerializedDataSet(ds))
		using (var serializer = AlfaDataSet.AlfaDataSetBufferSerializer.Serialize(ds, buf, true, 10))
		{
			if (serializer.IsSingleBuffer)
			{
				t.WriteLogError("Second buffer has not been created.");
				return;
			}

			buf.Seek(0, SeekOrigin.Begin);
			var rbuf = serializer.RowsBuffer;
			rbuf.Seek(0, SeekOrigin.Begin);

			var ds2 = this.Cntx.CreateDataSet();
			// Start 0 and count DefaultRowsCount request every row through the range callback
			// rather than the whole-array callback.
			AlfaDataSet.AlfaDataSetBufferSerializer.DeserializeDataSet(buf, ds2, 0, DefaultRowsCount, (offset, count) =>
			{
				rbuf.Seek(offset, SeekOrigin.Begin);
				return rbuf.GetBytes(count);
			});

			if (!ds2.Rows.Enumerate().SelectMany(r => r.Values.Cast<AlfaValue>()).SequenceEqual(targetValues))
			{
				t.WriteLogError("Secondary rows buffer has been restored incorrectly");
			}
		}
	}

	[AlfaMethod("ScriptHandler", "OnExecuteDesignScript")]
	public void CanSerializeInOneBufferIfRowsLessThanThreshold(AlfaMMDesignHelper aHelper)
	{
		var t = aHelper.DesignManager.Tracer;
		var ds = MakeTestDs(DefaultRowsCount, this.Cntx.ModelSource);
		var targetValues = ds.Rows.Enumerate().Skip(0).Take(DefaultRowsCount).SelectMany(r => r.Values.Cast<AlfaValue>()).ToList();

		using (var buf = new AlfaSerializedDataSet(ds))
		using (var serializer = AlfaDataSet.AlfaDataSetBufferSerializer.Serialize(ds, buf, true, 200))
		{
			if (!serializer.IsSingleBuffer)
			{
				t.WriteLogError("Second buffer has been erroneously created.");
				return;
			}

			buf.Seek(0, SeekOrigin.Begin);
			var ds2 = this.Cntx.CreateDataSet();
			// The callback is null because a single buffer holds everything; the full range 0 to
			// 100 is read from buf.
			AlfaDataSet.AlfaDataSetBufferSerializer.DeserializeDataSet(buf, ds2, 0, DefaultRowsCount, null);
			if (!ds2.Rows.Enumerate().SelectMany(r => r.Values.Cast<AlfaValue>()).SequenceEqual(targetValues))
			{
				t.WriteLogError("Rows have been restored incorrectly");
			}
		}
	}

	/// <summary>
	/// Also the modulus for string lengths in MakeTestDs, so generated strings are 0 to 99
	/// characters long.
	/// </summary>
	private const int DefaultRowsCount = 100;
	private const string V1ColName = "Value1";
	private const string V2ColName = "Value2";

	#endregion

	#region Utilities methods

	/// <summary>
	/// Builds a data set from the model source's context with columns Value1 (string) and Value2
	/// (integer), then adds rowsCount rows of random content. The loop counts the rowsCount
	/// parameter down to zero; zero or a negative value yields an empty set with only the two
	/// columns.
	/// </summary>
	private static AlfaDataSet MakeTestDs(int rowsCount, AlfaModelSource ms)
	{
		var ds = ms.Context.CreateDataSet();

		ds.AddColumn(V1ColName, AlfaValueType.String, false);
		ds.AddColumn(V2ColName, AlfaValueType.Integer, false);
		var v1Id = ds.GetColIndex(V1ColName);
		// Column indexes are looked up once, so rows are filled by index rather than by name.
		var v2Id = ds.GetColIndex(V2ColName);

		var x = new byte[4];

		// The generator is disposed when the method returns, after all rows are filled.
		using var rng = RandomNumberGenerator.Create();

		for (; rowsCount > 0; rowsCount--)
		{
			rng.GetBytes(x);
			// Any Int32, including negative values, goes into Value2.
			int i = BitConverter.ToInt32(x, 0);

			rng.GetBytes(x);
			// The length is taken modulo 100, giving 0 to 99, so some rows get an empty string.
			var l = Math.Abs(BitConverter.ToInt32(x, 0)) % DefaultRowsCount;

			var chars = new char[l];
			var b = new byte[1];
			for (int j = 0; j < l; j++)
			{
				rng.GetBytes(b);
				// Maps a random byte to printable ASCII 32 to 126. For example, byte 200 gives 200
				// % 95 = 10, plus 32 = 42, which is '*'. Math.Abs has no effect because a byte is
				// never negative.
				chars[j] = Convert.ToChar(Math.Abs(b[0]) % 95 + 32);
			}

			// The row is added empty and then filled through the column indexes found above.
			var row = ds.AddEmptyRow();
			row[v1Id].Set(new string(chars));
			row[v2Id].Set(i);
		}

		return ds;
	}

	#endregion
}
