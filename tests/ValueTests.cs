/*
 * Checks LogMessage and JobAttributes as values. Copy constructors must give equal but independent
 * objects, and equality, hash codes and ToString must agree. The marshallers must round-trip a
 * message whether or not its optional parts are set, and SizeOf must match the encoded length. The
 * Encode and Decode helpers wrap the marshallers over in-memory streams and pass null and a fresh
 * InterfaceBrokers as the last two arguments. The last test captures Console.Error to check the
 * report given when a required Timestamp is null.
 */
namespace Ixvera.IFace.Logmonitor.Tests
{
    /// <summary>
    /// LogMessage and JobAttributes as values, and their marshallers.
    /// </summary>
    public class ValueTests
    {
        static byte[] Encode(LogMessage message)
        {
            System.IO.MemoryStream buffer = new System.IO.MemoryStream();
            LogMessageMarshaller.Encode(new System.IO.BinaryWriter(buffer), message, null, new InterfaceBrokers());
            return buffer.ToArray();
        }

        static LogMessage Decode(byte[] bytes)
        {
            return LogMessageMarshaller.Decode(new System.IO.BinaryReader(new System.IO.MemoryStream(bytes)), null, new InterfaceBrokers());
        }

        [Xunit.Fact]
        public void CopiesAreEqualAndIndependentValues()
        {
            LogMessage original = Messages.Full();
            LogMessage copy = new LogMessage(original);

            Xunit.Assert.True(copy == original);
            Xunit.Assert.Equal(original.GetHashCode(), copy.GetHashCode());
            Xunit.Assert.Equal(original.ToString(), copy.ToString());
            Xunit.Assert.Contains("error_code=E100", copy.ToString());
            Xunit.Assert.Contains("media_feed_direction=long-edge", copy.ToString());

            // Changing a nested field of the copy leaves the original unchanged, so JobAttributes
            // is copied rather than shared. The field also takes part in equality.
            copy.JobAttributes.MediaFeedDirection = "short-edge";
            Xunit.Assert.Equal("long-edge", original.JobAttributes.MediaFeedDirection);
            Xunit.Assert.True(copy != original);
            Xunit.Assert.False(copy.Equals(original));

            LogMessage later = new LogMessage(original);
            // The same holds for Timestamp: bumping the copy's ticks leaves the original at its
            // set value and makes the two unequal.
            later.Timestamp.Ticks++;
            Xunit.Assert.Equal(638000000000000001, original.Timestamp.Ticks);
            Xunit.Assert.False(later.Equals(original));
        }

        [Xunit.Fact]
        public void MarshallerCarriesAMessageWithAndWithoutItsOptionalParts()
        {
            LogMessage full = Messages.Full();
            byte[] fullBytes = Encode(full);
            LogMessage fullBack = Decode(fullBytes);
            // SizeOf must give the exact number of bytes written, both here with every optional
            // part and below with none.
            Xunit.Assert.Equal(LogMessageMarshaller.SizeOf(full), fullBytes.Length);
            Xunit.Assert.Equal(full, fullBack);
            // The Has properties must come back true when all three optional parts were set.
            Xunit.Assert.True(fullBack.HasErrorMri && fullBack.HasErrorMessage && fullBack.HasJobAttributes);

            // Only ErrorCode and Type are set, so all three Has properties are expected to come
            // back false after decoding.
            LogMessage bare = new LogMessage { ErrorCode = "E200", Type = LogType.Event };
            byte[] bareBytes = Encode(bare);
            LogMessage bareBack = Decode(bareBytes);
            Xunit.Assert.Equal(LogMessageMarshaller.SizeOf(bare), bareBytes.Length);
            Xunit.Assert.Equal(bare, bareBack);
            Xunit.Assert.False(bareBack.HasErrorMri || bareBack.HasErrorMessage || bareBack.HasJobAttributes);
        }

        [Xunit.Fact]
        public void JobAttributesWithNullStrings()
        {
            // Null strings print as 'none', yet still compare and hash equal to a copy. They
            // differ from a default JobAttributes, so a default does not hold null in both of
            // these fields.
            JobAttributes nulls = new JobAttributes { MediaName = null, MediaFeedDirection = null };

            Xunit.Assert.Contains("media_name='none'", nulls.ToString());
            Xunit.Assert.Contains("media_feed_direction='none'", nulls.ToString());
            Xunit.Assert.True(nulls == new JobAttributes(nulls));
            Xunit.Assert.Equal(nulls.GetHashCode(), new JobAttributes(nulls).GetHashCode());
            Xunit.Assert.True(nulls != new JobAttributes());

            System.IO.MemoryStream buffer = new System.IO.MemoryStream();
            JobAttributesMarshaller.Encode(new System.IO.BinaryWriter(buffer), nulls, null, new InterfaceBrokers());
            JobAttributes back = JobAttributesMarshaller.Decode(new System.IO.BinaryReader(new System.IO.MemoryStream(buffer.ToArray())), null, new InterfaceBrokers());
            // Decoding keeps MediaName null. Staple was never assigned and comes back as an empty
            // string, and the decoded value equals the one that was encoded.
            Xunit.Assert.Null(back.MediaName);
            Xunit.Assert.Equal("", back.Staple);
            Xunit.Assert.Equal(nulls, back);
        }

        [Xunit.Fact]
        public void NullTimestampIsReportedByTheMarshallersAssertion()
        {
            System.IO.TextWriter standardError = System.Console.Error;
            System.IO.StringWriter reported = new System.IO.StringWriter();
            System.Console.SetError(reported);
            try
            {
                // The test requires only some exception, not a particular type, but the
                // marshaller's check must also write the named field to Console.Error.
                Xunit.Assert.ThrowsAny<System.Exception>(() => Encode(new LogMessage { Timestamp = null }));
            }
            finally
            {
                // Restoring here, even when the assert fails, keeps later tests writing to the
                // real standard error.
                System.Console.SetError(standardError);
            }
            Xunit.Assert.Contains("Non-optional element 'item.Timestamp' in struct 'LogMessage' is null", reported.ToString());
        }
    }
}
