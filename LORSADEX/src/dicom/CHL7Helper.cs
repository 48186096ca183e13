/*
 * Builds an HL7 message from the server's template and delivers it either as a file or over TCP,
 * updating the transaction's byte, page and error counters. Send picks the transport and asks
 * MailMerge for the filled buffer, which carries MLLP framing bytes only for TCP. For TCP, Send
 * also waits for a framed reply. MailMerge replaces ${...} placeholders with the time, the Base64
 * document, wave CSV from GetWavesAsCSV, or study properties found by reflection. Failures are
 * logged and counted on the transaction rather than thrown.
 */
namespace lorsadex.dicom
{
   using System;
   using System.Net;
   using System.Text;

   using lorsadex.data.study;
   using drabetia.share.dicom;
   using drabetia.share.utils;

   public class CHL7Helper
   {
      internal static void Send(DicomSendTransaction transaction)
      {
         if (null == transaction) throw new ArgumentNullException("transaction");

         CServerDicomMwl server = transaction?.server;
         Boolean startEndMLLP = (server.TransportType == CServerDicomMwl.eTransportType.TCP);

         // The buffer is counted before any transport runs, so a transport type other than FILE or
         // TCP still adds to Status_TotalBytes but sends nothing. The buffer is disposed when this
         // block ends.
         using (CMyBuf buf = MailMerge(transaction, startEndMLLP))
         {
            transaction.Status_TotalPages = 1;
            transaction.Status_TotalBytes = transaction.Status_TotalBytes + buf.Length;

            if (server.TransportType == CServerDicomMwl.eTransportType.FILE)
            {
               try
               {
                  // The message goes to a file named HL7.txt inside transaction.FilePath, and the
                  // count Dump returns is what is added to the sent total.
                  long bytesRead = buf.Dump(System.IO.Path.Combine(transaction.FilePath, "HL7.txt"));
                  transaction.Status_TotalBytesSent = transaction.Status_TotalBytesSent + bytesRead;
                  transaction.Status_TotalPagesSent = 1;
               }
               catch (Exception ex)
               {
                  CLogger.Log.Error(ex);
                  transaction.countError++;
                  transaction.AddServerStatus(string.Format("failed to write file: {0}\n", transaction.FilePath), true, true);
               }
            }
            else if (server.TransportType == CServerDicomMwl.eTransportType.TCP)
            {
               try
               {
                  using (CMyTCP tcp = new CMyTCP())
                  {
                     tcp.serverIP = server.ipAddress;
                     tcp.serverPort = server.ipPort;
                     tcp.Open();
                     if (tcp.IsOpen)
                     {
                        long bytesWritten = buf.Dump(tcp.stream);
                        transaction.Status_TotalBytesSent = transaction.Status_TotalBytesSent + bytesWritten;
                        transaction.Status_TotalPagesSent = 1;

                        Byte[] response = new Byte[8192];
                        DateTime startAt = DateTime.Now;
                        int bytesRead = 0;
                        bool gotExpectedResponse = false;
                        // Reads accumulate in response until a complete MLLP frame arrives, ten
                        // seconds pass, or the 8192-byte buffer fills. A reply is accepted when it
                        // has more than two bytes, starts with 0x0B and ends with 0x1C 0x0D; its
                        // content is not examined.
                        while ((DateTime.Now - startAt).TotalMilliseconds < 10000 && bytesRead < response.Length)
                        {
                           bytesRead = bytesRead + tcp.Read(response, bytesRead, response.Length - bytesRead);
                           if ((2 < bytesRead) && (0x0B == response[0]) && (0x1C == response[bytesRead - 2]) && (0x0D == response[bytesRead - 1]))
                           {
                              gotExpectedResponse = true;
                              break;
                           }
                        }
                        // A timeout or full buffer without a closing frame counts as one error,
                        // and the bytes already sent stay counted.
                        if (!gotExpectedResponse)
                        {
                           transaction.countError++;
                           transaction.AddServerStatus("failed to read proper response from server\n", true, true);
                        }
                     }
                  }
               }
               catch (Exception ex)
               {
                  CLogger.Log.Error(ex);
                  transaction.countError++;
                  transaction.AddServerStatus("failed to write tcp\n", true, true);
               }
            }
         }
      }
      /// <summary>
      /// Scans the template left to right, with i marking the first unconsumed character. Literal
      /// text is copied as UTF-8 and each ${keyword} span is replaced by its value. For example,
      /// "A${DateTime.Now}B" gives "A", a yyyyMMddHHmmss stamp, then "B". With no server or
      /// template it returns an empty, unframed buffer; the caller disposes the result.
      /// </summary>
      private static CMyBuf MailMerge(DicomSendTransaction transaction, Boolean addStartEndMLLP)
      {
         CMyBuf buf = new CMyBuf();
         if (null == transaction?.server) return buf;

         string template = transaction.server.HL7Template;
         if (string.IsNullOrEmpty(template)) return buf;

         if (addStartEndMLLP) buf.WriteString("\x0B");

         int i = 0;
         int iLeft = 0;
         int iRight = 0;
         while (true)
         {
            iLeft = template.IndexOf("${", i);
            if (-1 == iLeft) break;

            iRight = template.IndexOf("}", iLeft);
            // A "${" with no closing brace ends the scan, and the copy after the loop then writes
            // everything from i onward, including that "${", as plain text.
            if (-1 == iRight) break;

            buf.Write(Encoding.UTF8.GetBytes(template.Substring(i, iLeft - i)));

            iLeft += 2;    // skip '${'
            // i moves past the closing brace here, so every continue below resumes after this
            // placeholder.
            i = iRight + 1;   // skip '}'

            string keyword = template.Substring(iLeft, iRight - iLeft);

            if (keyword.Equals("Report.PDF"))
            {
               buf.Write(Encoding.UTF8.GetBytes(Convert.ToBase64String(transaction.EncapsulatedDocument.ToBytes())));
               continue;
            }
            else if (keyword.Equals("DateTime.Now"))
            {
               string s = DateTime.Now.ToString("yyyyMMddHHmmss");
               buf.Write(Encoding.UTF8.GetBytes(s));
               continue;
            }
            else if (keyword.Equals("Waves.CSV"))
            {
               buf.Write(Encoding.UTF8.GetBytes(GetWavesAsCSV(transaction)));
               continue;
            }
            else
            {
               // Study keywords walk properties by name: Study.X.Y reads transaction.Study, then
               // its X, then Y, and any DateTime met on the way becomes a yyyyMMddHHmmss string. A
               // name that matches no property is skipped and the current object is kept, so an
               // unknown last segment prints its parent's ToString. A null anywhere along the path
               // writes nothing.
               string[] chunks = keyword.Split('.');
               if (0 < chunks.Length)
               {
                  if (chunks[0].Equals("Study"))
                  {
                     object o = transaction.Study;
                     int j = 1;
                     while ((null != o) && (j < chunks.Length))
                     {
                        var propertyInfo = o.GetType().GetProperty(chunks[j++]);
                        if (null != propertyInfo)
                        {
                           o = propertyInfo.GetValue(o);
                           if (o is System.DateTime dt)
                              o = dt.ToString("yyyyMMddHHmmss");
                        }
                     }
                     if (null != o)
                     {
                        string s = o.ToString();
                        if (!string.IsNullOrEmpty(s))
                           buf.Write(Encoding.UTF8.GetBytes(s));
                     }
                     continue;
                  }
               }
            }
            // Any other keyword, such as ${Foo}, is written back as "Foo" without its delimiters.
            buf.Write(Encoding.UTF8.GetBytes(keyword)); // not handled, so put it back in the stream
         }

         if (template.Length > i) buf.Write(Encoding.UTF8.GetBytes(template.Substring(i, template.Length - i)));
         if (addStartEndMLLP) buf.WriteString("\x1C\x0D");

         return buf;
      }
      /// <summary>
      /// Returns a CSV header plus up to two rows per wave set, a "cooked" row from wavePoints and
      /// a "raw" row from wavePointsRaw. Each row starts with the wave's rate, speed, position and
      /// scale and the site's region description. A missing study gives an empty string with no
      /// header.
      /// </summary>
      private static string GetWavesAsCSV(DicomSendTransaction transaction)
      {
         StringBuilder sb = new StringBuilder();

         CStudy study = transaction?.Study;
         if (null == study) return "";

         string heading = "SampleRate,SweepSpeed,Position,Scale,Description,State";
         sb.Append(heading);
         sb.Append('\n');
         foreach (lorsadex.data.study.eTestType TestType in study.Tests.Tests.Keys)
         {
            CTest test = study.Tests.GetTest(TestType, false);
            if (null == test) continue;
            if (!test.HasData()) continue;
            if (!test.HasDataSites()) continue;

            foreach (CSiteData sd in test.SitesData)
            {
               if (null == sd) continue;
               if (!sd.HasData()) continue;

               // Scale indexes 0 through 10 are each queried for waves in Done mode, and an index
               // that returns null is skipped.
               for (int iScale = 0; iScale < 11; iScale++)
               {
                  lorsadex.data.scope.wave.CWaves waves = sd.GetWaves(lorsadex.data.scope.wave.eAcquireMode.Done, iScale);
                  if (null != waves)
                  {
                     var wvString = lorsadex.data.scope.wave.WaveToString.ToString(waves);
                     if (null != wvString)
                     {
                        lorsadex.data.scope.wave.CWave wv = wvString.wave;
                        // Invariant formatting keeps decimal points as dots whatever the machine
                        // culture, so numbers do not clash with the comma separators.
                        string rowBase = FormattableString.Invariant($"{wv.SampleRate},{wv.SweepSpeed},{wv.Position},{wv.Scale},{sd.Region.Description},");
                        if (null != wvString?.wavePoints)
                        {
                           sb.Append(rowBase);
                           sb.Append("cooked,");
                           sb.Append(wvString.wavePoints);
                           sb.Append('\n');
                        }
                        if (null != wvString?.wavePointsRaw)
                        {
                           sb.Append(rowBase);
                           sb.Append("raw,");
                           sb.Append(wvString.wavePointsRaw);
                           sb.Append('\n');
                        }
                     }
                  }
               }
            }
         }
         return sb.ToString();
      }
   }
}
