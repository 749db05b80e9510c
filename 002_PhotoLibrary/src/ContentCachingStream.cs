using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Common.Core;
using System.Threading;
using Common.Core.Logging;
using Common.Core.Types;
using Common.Core.Synchronization;

namespace PhotoLibrary
{
    public sealed class ContentCachingStream : AfcFileStream
    {
        private bool keepCache;
        
        private List<Int64Range> m_rngContentCached;
        private Stream m_fsContentCached;
        private long m_customMaxCacheFrom;
        private bool m_isCachedFullClosed;
        private int m_maxCacheSize = 7340032; //7`168 KB or 7 MB Max
        private List<Int64Range> m_rngCachedInMemory = new List<Int64Range>();
        private MemoryStream m_msContentCached = new MemoryStream();
        private CancelationObject m_cOperationDone = new CancelationObject();

        /*CONSTRUCTOR*/
        internal ContentCachingStream(HouseArrestClient parent, string path, IntPtr fileHandle, 
            bool canRead, bool canWrite, FileShare fileShare, bool keepCache = true)
            : base(parent, path, fileHandle, canRead, canWrite, fileShare)
        {
            this.keepCache = keepCache;
            m_fsContentCached = m_msContentCached;
            m_rngContentCached = m_rngCachedInMemory;
        }
        //\CONSTRUCTOR

        public int MaxSize
        {
            get
            {
                return m_maxCacheSize;
            }
            set
            {
                m_maxCacheSize = value;
            }
        }

        private bool hasFileCached
        {
            get
            {
                return (m_fsContentCached != m_msContentCached);
            }
        }

        public override Stream CreateStream()
        {
            if (Closed)
            {
                return m_fsContentCached;
            }

            try
            {
                return Device.Device.InvokeOnDispatcher<Stream>(createStreamLogic);
            }
            catch
            {
                return null;
            }
        }

        private Stream createStreamLogic()
        {
            if (!Closed)
            {
                cacheWholeFile();
            }

            return m_fsContentCached;
        }
        
        public override bool WriteBytes(byte[] byteBuffer, long writeOffset, uint bytesToWrite)
        {
            return Device.Device.InvokeOnDispatcher(writeLogic, byteBuffer, writeOffset, bytesToWrite);
        }

        private bool writeLogic(byte[] byteBuffer, long writeOffset, uint bytesToWrite)
        {
            bool rtn = base.WriteBytes(byteBuffer, writeOffset, bytesToWrite);

            if (rtn)
            {
                storeInFS(new CacheEntry(writeOffset, byteBuffer, bytesToWrite));
            }

            return rtn;
        }

        public override bool ReadBytes(long readOffset, uint bytesToRead, out byte[] byteBuffer)
        {
            byteBuffer = Device.Device.InvokeOnDispatcher(readBytesLogic, readOffset, bytesToRead);
            return (byteBuffer != null);
        }

        private byte[] readBytesLogic(long readOffset, uint bytesToRead)
        {
            byte[] rtnBuf = new byte[bytesToRead];
            Int64Range rngRequested = new Int64Range(readOffset, readOffset + bytesToRead);
            long intCounter = readOffset;
            List<CacheEntry> blkList = new List<CacheEntry>();

            /********************\
             BEGIN => IF Instance is On HDD
            \********************/
            if (hasFileCached)
            {
                // Check overlap with range in memory and mirror in hdd
                if (!this.m_isCachedFullClosed)
                {
                    mergeRngList(this.m_rngCachedInMemory);
                    // While the background copy runs, bytes below m_customMaxCacheFrom may not yet
                    // be in the temporary file, so the memory copy is consulted first and the file
                    // only fills what remains.
                    intCounter = getByteBufferFromStream(rtnBuf, intCounter, rngRequested, this.m_rngCachedInMemory, this.m_msContentCached, blkList);
                } //\IF
            } //\IF
            /********************\
             \END => IF Instance is On HDD
            \********************/

            /********************\
             BEGIN => IF We have not completed the read operation
            \********************/
            if (intCounter < rngRequested.To)
            {
                mergeRngList(this.m_rngContentCached);
                intCounter = getByteBufferFromStream(rtnBuf, intCounter, rngRequested, this.m_rngContentCached, this.m_fsContentCached, blkList);
            } //\IF
            /********************\
             \END => IF We have not completed the read operation
            \********************/

            /********************\
             BEGIN => IF We have STILL not completed the read, so we read from the device
            \********************/
            byte[] seqInBytes;
            if (intCounter < rngRequested.To)
            {
                // Fetches everything from the last cached byte to the end of the request in one
                // device call; only the successfully read bytes are queued for caching.
                if (base.ReadBytes(intCounter, (uint)(rngRequested.To - intCounter), out seqInBytes))
                {
                    blkList.Add(new CacheEntry(intCounter, seqInBytes, seqInBytes.Length));
                }
                else
                {
                    seqInBytes = new byte[rngRequested.To - intCounter];
                }

                // A failed device read leaves a zero-filled block of the missing length, so the
                // caller still gets a full-size buffer; such bytes are not added to blkList and
                // are never cached.
                Array.Copy(seqInBytes, 0, rtnBuf, intCounter - readOffset, seqInBytes.Length);

                intCounter = rngRequested.To;
            } //\IF
            /********************\
             \END => IF We have STILL not completed the read, so we read from the device
            \********************/

            foreach (CacheEntry blkB in blkList)
            {
                storeInFS(blkB);
            }

            return rtnBuf;
        }

        /***********************\
         BEGIN => Get bytebuffer from stream
        \***********************/
        private long getByteBufferFromStream(byte[] byteBufferRead, long oIntCounter, Int64Range oRngReq, List<Int64Range> rngCached, Stream fsContentCached, List<CacheEntry> blkList)
        {
            // this should be improved by starting at the right range instead of simply iterating over all ranges
            for (int intContCounter = 0; intContCounter < rngCached.Count; intContCounter++)
            {
                Int64Range rngTemp = rngCached[intContCounter];
                //If ranges overlaps what is still to read...
                if (rngTemp.Overlaps(oRngReq) && rngTemp.To > oIntCounter)
                {
                    //Read from cache
                    lock (fsContentCached)
                    {                    
                       
                        // Start of the overlap between the cached range and the rest of the
                        // request; bytes between the cursor and this point are a gap that must
                        // come from the device. Bytes below the cursor are filled already, by an
                        // earlier range or the memory pass, and are not read again.
                        long intMaxFrom = Math.Max(rngTemp.From, oIntCounter);
                        if (intMaxFrom > oIntCounter)
                        {
                            byte[] seqInBytes;
                            if (base.ReadBytes(oIntCounter, (uint)(intMaxFrom - oIntCounter), out seqInBytes))
                            {
                                blkList.Add(new CacheEntry(oIntCounter, seqInBytes, seqInBytes.Length));
                            }
                            else
                            {
                                seqInBytes = new byte[intMaxFrom - oIntCounter];
                            }

                            // The gap lands at the cursor's offset within the request buffer, so
                            // the cached bytes that follow stay in place.
                            Array.Copy(seqInBytes, 0, byteBufferRead, oIntCounter - oRngReq.From, seqInBytes.Length);
                            oIntCounter = intMaxFrom;
                        }

                        long intCurrentReadOffset = intMaxFrom - oRngReq.From; //this is also the offset within the currently read bytes
                        // Copies up to the end of the cached range or the end of the request,
                        // whichever comes first. Example: request 100..200, cached 150..300, gives
                        // offset 50 and Min(300-100-50, 100-50) = 50 bytes.
                        long bytesToCopy = Math.Min(rngTemp.To - oRngReq.From - intCurrentReadOffset, oRngReq.Length - intCurrentReadOffset);

                        if (fsContentCached.Position != intMaxFrom)
                        {
                            fsContentCached.Position = intMaxFrom;
                        }
                   
                        // The cursor advances by bytesToCopy even if Read returns fewer bytes; the
                        // ranges list is relied on to match what the stream holds.
                        fsContentCached.Read(byteBufferRead, (int)intCurrentReadOffset, (int)bytesToCopy);
                        oIntCounter += bytesToCopy;
                    }
                }
            }

            return oIntCounter;
        }
        //\END

        /**************************\
         BEGIN => Merge Range List
        \**************************/
        private void mergeRngList(List<Int64Range> rngBaseList)
        {
            // Pairs are re-checked until no merge happens, because a grown range can newly touch
            // ranges already skipped. Tangential ranges merge too, e.g. 0..10 and 10..20 become
            // 0..20.
            for (int intRng1 = 0; intRng1 < rngBaseList.Count - 1; intRng1++)
            {
                bool again = true;
                while (again == true)
                {
                    again = false;
                    for (int intRng2 = intRng1 + 1; intRng2 < rngBaseList.Count; )
                    {
                        if (rngBaseList[intRng1].OverlapsOrIsTangential(rngBaseList[intRng2]))
                        {
                            rngBaseList[intRng1] = Int64Range.FromRange(rngBaseList[intRng1].Union(rngBaseList[intRng2]));
                            rngBaseList.RemoveAt(intRng2);
                            again = true;
                        } //\IF
                        else
                        {
                            intRng2++;
                        } //\ELSE
                    } //\FOR
                } //\WHILE
            } //\FOR

            // Sorting by start lets the readers walk the ranges with a single forward cursor.
            rngBaseList.Sort(delegate(Int64Range rngSlot1, Int64Range rngSlot2)
            {
                return rngSlot1.From.CompareTo(rngSlot2.From);
            });
        }
        //\END

        private void storeInFS(CacheEntry blkInput)
        {
            // Once a block would end beyond MaxSize, storage moves to a temporary file; if no file
            // can be made, writing continues into memory.
            if (blkInput.Span.To > this.m_maxCacheSize)
            {
                startStorePreparation();
            }

            long storeFrom = blkInput.Span.From;
            // Extends the stream so writing past its current end leaves a defined zero-filled gap
            // instead of failing.
            // Locked like the writes, since the background copy may be writing the same stream.
            lock (m_fsContentCached)
            {
                if (m_fsContentCached.Length < storeFrom)
                {
                    m_fsContentCached.SetLength(storeFrom);
                }
            }

            if (hasFileCached)
            {
                // Blocks below m_customMaxCacheFrom must wait for the background copy, otherwise
                // it could overwrite them with the older memory bytes.
                if (this.m_customMaxCacheFrom > blkInput.Span.From)
                {
                    m_cOperationDone.WaitForFinished();
                }
            }

            //Lock cache access for a quick moment and write the bytes to it
            lock (m_fsContentCached)
            {
                if (m_fsContentCached.Position != blkInput.Span.From)
                {
                    m_fsContentCached.Position = blkInput.Span.From; //Go to the beginning of the range
                }

                m_fsContentCached.Write(blkInput.Data, 0, (int)blkInput.Span.Length);
            }

            //Add range
            m_rngContentCached.Add(blkInput.Span);
        }

        public override bool CanFlush()
        {
            return Device.Device.InvokeOnDispatcher(flushLogic);
        }

        private bool flushLogic()
        {
            bool rtn = base.CanFlush();

            if (rtn)
            {
                m_fsContentCached.Flush();
            }

            return rtn;
        }

        public override bool SetLength(ulong length)
        {
            return Device.Device.InvokeOnDispatcher(setLengthLogic, length);
        }

        private bool setLengthLogic(ulong length)
        {
            long oldLength = GetFileSize();
            long newLength = (long)length;

            bool rtn = base.SetLength(length);

            if (rtn)
            {
                // Repeated calls with the same length change nothing, so cache ranges are not
                // altered twice.
                if (newLength != oldLength) //This check is for successive calls of SetLength with same value...
                {
                    if (newLength > m_maxCacheSize)
                    {
                        startStorePreparation();
                    }

                    // The background copy must be finished before the file length changes under
                    // it.
                    if (hasFileCached)
                    {
                        m_cOperationDone.WaitForFinished();
                    }

                    m_fsContentCached.SetLength(newLength);
                    
                    // Growing the file adds the new tail as a cached range; the underlying stream
                    // was extended just above, so those bytes read as zeros.
                    if (newLength > oldLength)
                    {
                        m_rngContentCached.Add(new Int64Range(oldLength, newLength));
                    } //\IF
                    else //If setlength is SHORTER then before we need to swipe the cache bytes blocks
                    {                        
                        //Remove Fake bytes from Cached bytes
                        for (int i = 0; i < m_rngCachedInMemory.Count; )
                        {
                            if (m_rngCachedInMemory[i].From >= newLength)
                            {
                                m_rngCachedInMemory.RemoveAt(i);
                            }
                            else
                            {
                                if (m_rngCachedInMemory[i].Contains(newLength))
                                {
                                    m_rngCachedInMemory[i] = Int64Range.FromRange(m_rngCachedInMemory[i].Split(newLength)[0]);
                                    i++;
                                }
                                else
                                {
                                    i++;
                                } //\ELSE
                            } //\ELSE
                        } //\FOR

                        if (hasFileCached)
                        {
                            //Remove Fake bytes from Content Cached
                            for (int i = 0; i < m_rngContentCached.Count; )
                            {
                                if (m_rngContentCached[i].From >= newLength)
                                {
                                    m_rngContentCached.RemoveAt(i);
                                }
                                else
                                {
                                    if (m_rngContentCached[i].Contains(newLength))
                                    {
                                        m_rngContentCached[i] = Int64Range.FromRange(m_rngContentCached[i].Split(newLength)[0]);
                                        i++;
                                    }
                                    else
                                    {
                                        i++;
                                    } //\ELSE
                                } //\ELSE
                            } //\FOR
                        } //\IF
                    } //\ELSE
                } //\IF
                
            }
            return rtn;
        }

        internal override void Close()
        {
            if (Closed)
            {                
                    return;
            }

            try
            {
                Device.Device.InvokeOnDispatcher(closeLogic);
            }
            catch { }
        }

        private void closeLogic()
        {
            try
            {
                // When keepCache is false the cache is discarded and its temporary file deleted;
                // otherwise the whole file is read into the cache so CreateStream can still return
                // it after closing.
                if (!keepCache)
                {
                    if (hasFileCached)
                    {
                        //Need to wait operation of writing is completed
                        m_cOperationDone.RequestCancelation();
                        m_cOperationDone.WaitForFinished();

                        // The cast holds because hasFileCached is only true once the cache stream
                        // was replaced by a FileStream.
                        string path = ((FileStream)m_fsContentCached).Name;

                        m_fsContentCached.Close();
                        try
                        {
                            File.Delete(path);
                        }
                        catch
                        {
                        }
                        
                    }
                    else
                    {
                        m_fsContentCached.Dispose();
                    }
                }
                else
                {
                    cacheWholeFile();
                }
            }
            catch { }

            base.Close();
        }

        //Fills every gap of the file that is not cached yet, so the cache holds the whole file
        private void cacheWholeFile()
        {
            List<Int64Range> rngAll = new List<Int64Range>(m_rngCachedInMemory.Count + m_rngContentCached.Count);

            // While a temporary file exists the memory ranges may still hold data the file lacks,
            // so both lists count as cached.
            if (hasFileCached)
            {
                m_cOperationDone.WaitForFinished();
                rngAll.AddRange(m_rngCachedInMemory);
                rngAll.AddRange(m_rngContentCached);
            }
            else
            {
                rngAll.AddRange(m_rngContentCached);
            }

            mergeRngList(rngAll);

            long fileSize = GetFileSize();
            Int64Range rngFile = new Int64Range(0, fileSize);
            long intCounter = 0;

            for (int intContCounter = 0; intContCounter < rngAll.Count; intContCounter++)
            {
                Int64Range rngTemp = rngAll[intContCounter];
                if (rngTemp.Overlaps(rngFile))
                {
                    lock (m_fsContentCached)
                    {
                        long intMaxFrom = Math.Max(rngTemp.From, rngFile.From);
                        if (intMaxFrom > intCounter)
                        {
                            byte[] seqInBytes;
                            if (base.ReadBytes(intCounter, (uint)(intMaxFrom - intCounter), out seqInBytes))
                            {
                                storeInFS(new CacheEntry(intCounter, seqInBytes, seqInBytes.Length));
                            }

                            intCounter = intMaxFrom;
                        }

                        long intCurrentOffset = intMaxFrom - rngFile.From;
                        // Advances past the cached part of the range clipped to the file size,
                        // like the copy step in getByteBufferFromStream but without reading bytes.
                        intCounter += Math.Min(rngTemp.To - rngFile.From - intCurrentOffset, rngFile.Length - intCurrentOffset);
                    }
                }
            }

            if (intCounter < rngFile.To)
            {
                byte[] seqInBytes;
                if (base.ReadBytes(intCounter, (uint)(rngFile.To - intCounter), out seqInBytes))
                {
                    storeInFS(new CacheEntry(intCounter, seqInBytes, seqInBytes.Length));
                }
            }

            // A cache grown by earlier writes past the current end is cut to the real file size.
            if (m_fsContentCached.Length > fileSize)
            {
                m_fsContentCached.SetLength(fileSize);
            }
        }

        private void startStorePreparation()
        {            
            //If store buffer is full, create cache file for rest of blocks
            if (!hasFileCached)
            {
                DirectoryInfo directoryInfo = Device.Device.GetDeviceDirectory();
                if (directoryInfo != null)
                {
                    try
                    {
                        // Everything below this offset is still only in memory until the
                        // background copy finishes; the file is presized to it.
                        m_customMaxCacheFrom = m_msContentCached.Length;
                        FileStream fsNew = File.Open(
                            System.IO.Path.Combine(directoryInfo.FullName, Guid.NewGuid().ToString()),
                            FileMode.Create, FileAccess.ReadWrite, FileShare.None );
                        fsNew.SetLength(m_customMaxCacheFrom);

                        m_fsContentCached = fsNew;
                        // The file starts with an empty range list; the memory ranges move over
                        // only in storeOperationFinished, after the copy is complete.
                        m_rngContentCached = new List<Int64Range>();
                        startCopyMemoryToFile();
                    }
                    catch
                    {
                    }                    
                } //\IF
            } //\IF
        }

        private void startCopyMemoryToFile()
        {
            new Thread(copyMemoryToFile) { IsBackground = true }.Start(); 
        }
        
        //This method runs on a background thread after the store buffer is full; it copies the blocks in memory to the cache file
        private void copyMemoryToFile()
        {
            // setting jump size
            int intJmp = 65536;

            //setting static object to use to jump in memory
            byte[] seqBytes = new byte[intJmp];
            int intBr = 0;
            int intRead = 0;

            //copy until the store buffer is end or the operation is stopped
            if (!m_cOperationDone.IsCancelationRequested)
            {
                do
                {                    
                    //lock the memstream to prevent weird errors
                    lock (m_msContentCached)
                    {
                        if (m_msContentCached.Position != intRead)
                        {
                            m_msContentCached.Position = intRead;
                        }

                        intBr = m_msContentCached.Read(seqBytes, 0, intJmp);

                        if (intBr > 0)
                        {
                            //lock access to the fsCreatedContentCache also to prevent it from writing the same time
                            lock (m_fsContentCached)
                            {
                                if (m_fsContentCached.Position != intRead)
                                {
                                    m_fsContentCached.Position = intRead;
                                }
                                m_fsContentCached.Write(seqBytes, 0, intBr);
                            } // \lock
                        } // \if
                    } // \lock

                    intRead += intBr;

                    if (intBr <= 0)
                    {
                        break;
                    }
                }
                while (!m_cOperationDone.IsCancelationRequested);
            }

            //Say operation is done!
            m_cOperationDone.SetFinished();

            //Do the work in the right synchronization context.
            try
            {
                // Range lists are moved on the device's context, the same one as reads and writes,
                // so they are not changed under a running read.
                Device.Device.InvokeOnDispatcher(storeOperationFinished);
            }
			catch (ObjectDisposedException)
			{
				// everything shut down while we were working, so perform cleanup
				m_msContentCached.Dispose();
				m_isCachedFullClosed = true;
			}
        }

        public void Shutdown()
        {
            try
            {
                m_msContentCached.Close();
                m_msContentCached.Dispose();
                m_msContentCached = null;
                GC.Collect(5);

                m_fsContentCached.Close();
                m_fsContentCached.Dispose();
                m_fsContentCached = null;
                GC.Collect(5);

                // Clear the memory range list
                m_rngCachedInMemory.Clear();
                m_rngCachedInMemory = null;
                GC.Collect(5);

                // Clear the file range list
                m_rngContentCached.Clear();
                m_rngContentCached = null;
                GC.Collect(5);

                Logger.DebugLog("AMDeviceFileWithContentCache FULL_CLOSE");
            }
            catch { }
        }
        
        
        private void storeOperationFinished()
        {
            // so add the ranges in memory to the range in filesystem
            m_rngContentCached.AddRange(m_rngCachedInMemory);
            m_rngCachedInMemory.Clear();
            m_msContentCached.Dispose();
            m_isCachedFullClosed = true;
        }

        /// <summary>
        /// A block of bytes and the file range it covers; Span length comes from the count given,
        /// which may be less than the array length.
        /// </summary>
        private sealed class CacheEntry
		{
			private Int64Range m_rngBlock;
			private byte[] m_blkBytes;
			
			public CacheEntry(long offset, byte[] blkBytes, long length)
			{
				m_rngBlock = new Int64Range(offset, offset + length);
				this.m_blkBytes = blkBytes;
			}

			public Int64Range Span
			{
				get
				{
					return m_rngBlock;
				}
			}

			public byte[] Data
			{
				get
				{
					return m_blkBytes;
				}
			}
		}
    }
}
