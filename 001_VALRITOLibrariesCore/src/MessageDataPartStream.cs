/*
 * Rebuilds a fragmented message body as a MultiStream whose parts come from MessageManager, one
 * indexed part per ReadDataPart call. Each part is buffered fully in memory, and its length is
 * added to Size.
 */
using VALRITO.Libraries.Common.Streams;
using VALRITO.Libraries.Model.Config;
using System;
using System.IO;

namespace VALRITO.Libraries.Core
{
  public class MessageDataPartStream : MultiStream
  {
    private readonly Guid messageId;
    private readonly MessageManager messageManager;
    private readonly LogDatabase logDatabase;

    /// <summary>
    /// Starts at 0 and adds the byte length of every part passed through ReadFully.
    /// </summary>
    public long Size { get; private set; }

    public MessageDataPartStream(string connectionString, Guid messageId, string domainUser, LogDatabase logDatabase)
    {
      this.messageId = messageId;
      messageManager = new MessageManager(connectionString, domainUser);
      this.logDatabase = logDatabase;
    }

    public StreamReader GetMessageBodyStream()
    {
      // Read the entire stream
      MemoryStream ms = new MemoryStream();
      byte[] buffer = new byte[1024];

      int read;
      // Reads through this stream in 1024-byte chunks until Read returns 0.
      while ((read = this.Read(buffer, 0, 1024)) != 0)
      {
        ms.Write(buffer, 0, read);
      }

      // rewind our stream
      ms.Seek(0, SeekOrigin.Begin);
      return new StreamReader(ms);
    }

    override public StreamReader ReadDataPart(int dataPartIndex)
    {
      var stream = messageManager.GetMessageBody(messageId, dataPartIndex, logDatabase);
      // A null part ends the part sequence for this message.
      if (stream == null)
        return null;
      return new StreamReader(ReadFully(stream.BaseStream));
    }

    private MemoryStream ReadFully(Stream input)
    {
      byte[] buffer = new byte[1024];
      int currentReadCount;
      var output = new MemoryStream();
      while ((currentReadCount = input.Read(buffer, 0, buffer.Length)) > 0)
      {
        output.Write(buffer, 0, currentReadCount);
      }
      
      // Counted before rewinding so Size reflects the part's full length.
      Size += output.Length;
      output.Seek(0, SeekOrigin.Begin);
      return output;
    }
  }
}
