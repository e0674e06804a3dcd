/*
 * Decides how a new file-activity event (CEventDetail) relates to the events before it, so that
 * repeated or split reports of one action can be dropped or merged. bIsDuplicateEvent compares the
 * new event with the single previous event held in the ObjOldEvent field. It normalizes timestamps
 * and then reports a duplicate, rewrites the new event into one "MD" event for temporary-file save
 * patterns, or lets it through. On normal completion the new event becomes ObjOldEvent for the
 * next call. BisMultipleModify and BisMultipleModifyEx instead look up a stored event with the
 * same path in IExtAttributeList or IREExtAttributeList, and a true bRValid from
 * bIsDuplicateEvent, if handed to BisMultipleModifyEx, makes it return false at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;


namespace LogReader
{
    public partial class CLogReader : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Returns true only when the new event repeats ObjOldEvent under one of the pairings
        /// below; new events, merged rewrites and errors all give false. bIsDir, Where and UserName
        /// are compared in every pairing, so a different user or location never matches.
        /// ObjOldEvent must already hold an event: a null there throws, is logged, and leaves
        /// ObjOldEvent unchanged. The new event's dateTime is parsed as given and never normalized,
        /// so text that DateTime.Parse rejects also ends in the catch block.
        /// </summary>
        public bool bIsDuplicateEvent(CEventDetail ObjNewEvent, CEventDetail ObjAttributeExtentedEvents,ref bool bValid, ref bool bRValid)
        {
            bool bIsDuplicate = false;
            try
            {
                // An event without a timestamp skips every comparison and simply becomes the new
                // ObjOldEvent.
                if (ObjOldEvent.dateTime != null)
                {
                    // Strips apostrophes and turns the 'T' date/time separator into a space, so
                    // text like 'yyyy-MM-ddTHH:mm:ss' becomes yyyy-MM-dd HH:mm:ss before parsing;
                    // the stored event itself is changed.
                    ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");

                    // A permissions change on the stored event is renamed to the code FMS for
                    // folders or MS otherwise, so it can pair with new events that use those
                    // codes; bIsDir holds text here, with "Folder" marking a directory.
                    if (ObjOldEvent.What == "Security Change (Permissions)")
                    {
                        if (ObjOldEvent.bIsDir == "Folder")
                        {
                            ObjOldEvent.What = "FMS";
                        }
                        else
                        {
                            ObjOldEvent.What = "MS";
                        }
                    }

                    // Same action code: a repeat within two seconds with identical path and
                    // attributes is a duplicate. If the other fields differ, control skips the
                    // whole else-if chain below, and only the RE/.tmp and !FOP checks after it can
                    // still apply.
                    if (ObjNewEvent.What == ObjOldEvent.What)
                    {
                        ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");
                        // Math.Abs makes the window symmetric: an old event at 10:00:05 and a new
                        // one at 10:00:03 differ by 2 seconds and still count.
                        if (Math.Abs(DateTime.Parse(ObjNewEvent.dateTime).Subtract(DateTime.Parse(ObjOldEvent.dateTime)).TotalSeconds) <= 2)
                            if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                if (ObjNewEvent.NewPath == ObjOldEvent.NewPath)
                                    if (ObjNewEvent.Status == ObjOldEvent.Status)
                                        if (ObjNewEvent.Where == ObjOldEvent.Where)
                                            if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                        {
                            // The new event becomes the baseline, so a steady run collapses:
                            // events at 0 s, 2 s and 4 s each sit 2 s from their predecessor, so
                            // the second and third are both duplicates although the third is 4 s
                            // from the first.
                            ObjOldEvent = ObjNewEvent;
                            return true;
                        }
                    }
                    else if (ObjNewEvent.What == "MS" && ObjOldEvent.What == "MD")
                    {
                        ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");
                        if (Math.Abs(DateTime.Parse(ObjNewEvent.dateTime).Subtract(DateTime.Parse(ObjOldEvent.dateTime)).TotalSeconds) <= 2)
                            if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                if (ObjNewEvent.NewPath == ObjOldEvent.NewPath)
                                    if (ObjNewEvent.Status == ObjOldEvent.Status)
                                        if (ObjNewEvent.Where == ObjOldEvent.Where)
                                            if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                        {
                            ObjOldEvent = ObjNewEvent;
                            return true;
                        }
                    }
                    else if (ObjNewEvent.What == "!FMV" && ObjOldEvent.What == "!FOP")
                    {
                        ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");
                        if (Math.Abs(DateTime.Parse(ObjNewEvent.dateTime).Subtract(DateTime.Parse(ObjOldEvent.dateTime)).TotalSeconds) <= 2)
                            if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                if (ObjNewEvent.NewPath.Contains(ObjOldEvent.NewPath))
                                    if (ObjNewEvent.Status == ObjOldEvent.Status)
                                        if (ObjNewEvent.Where == ObjOldEvent.Where)
                                            if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                        {
                            ObjOldEvent = ObjNewEvent;
                            return true;
                        }
                    }
                    else
                    {
                        // The reverse pairing: a !FOP after !FMV or Move, with the old path
                        // containing the new one. The separate ifs in this block run in order,
                        // each only if no earlier one returned.
                        if (ObjNewEvent.What == "!FOP" && (ObjOldEvent.What == "!FMV" || ObjOldEvent.What == "Move"))
                        {
                            ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");
                            if (Math.Abs(DateTime.Parse(ObjNewEvent.dateTime).Subtract(DateTime.Parse(ObjOldEvent.dateTime)).TotalSeconds) <= 2)
                                if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                    if (ObjOldEvent.NewPath.Contains(ObjNewEvent.NewPath))
                                        if (ObjNewEvent.Status == ObjOldEvent.Status)
                                            if (ObjNewEvent.Where == ObjOldEvent.Where)
                                                if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                            {
                                ObjOldEvent = ObjNewEvent;
                                return true;
                            }
                        }
                        // Any code containing MS (for example MS or FMS) right after a create is
                        // folded into it, with a tighter window: the difference must be under one
                        // second, so exactly 1.0 s no longer matches.
                        if ((ObjNewEvent.What.Contains("MS")) && (ObjOldEvent.What == "Create" || ObjOldEvent.What.Contains("CR")))
                        {
                            ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");
                            if (Math.Abs(DateTime.Parse(ObjNewEvent.dateTime).Subtract(DateTime.Parse(ObjOldEvent.dateTime)).TotalSeconds) < 1)
                                if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                    if (ObjNewEvent.NewPath == ObjOldEvent.NewPath)
                                        if (ObjNewEvent.Status == ObjOldEvent.Status)
                                            if (ObjNewEvent.Where == ObjOldEvent.Where)
                                                if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                            {
                                ObjOldEvent = ObjNewEvent;
                                return true;
                            }
                        }
                        // Reached only when the two codes differ, for example a new !FRE after an
                        // old RE, since equal codes take the first branch. A match is not reported
                        // as a duplicate: the new event is rewritten in place and false is
                        // returned.
                        if (ObjNewEvent.What.Contains("RE") || ObjNewEvent.What.Contains("Rename"))
                        {
                            if (ObjOldEvent.What == "RE" || ObjOldEvent.What.Contains("Rename"))
                            {
                                ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");

                                // The .tmp test only requires both sides to agree: the new event's
                                // old name and the stored event's new name either both end in .tmp
                                // or neither does. NewPath is not compared in this pairing.
                                if (Math.Abs(DateTime.Parse(ObjNewEvent.dateTime).Subtract(DateTime.Parse(ObjOldEvent.dateTime)).TotalSeconds) <= 2)
                                    if (ObjNewEvent.OldPath.EndsWith(".tmp") == ObjOldEvent.NewPath.EndsWith(".tmp"))
                                    if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                            if (ObjNewEvent.Status == ObjOldEvent.Status)
                                                if (ObjNewEvent.Where == ObjOldEvent.Where)
                                                    if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                                {
                                    // The rewritten event is a single modify (MD) with an empty
                                    // OldPath, and it replaces ObjOldEvent like any other event.
                                    ObjNewEvent.What = "MD";
                                    ObjNewEvent.OldPath = "";
                                    ObjOldEvent = ObjNewEvent;
                                    return false;
                                }
                            }
                        }

                        // An old RE that renamed a .tmp file onto a path, followed within two
                        // seconds by an MS on that path, is rewritten as one MD. This test and the
                        // next four form one else-if chain, so at most one of their bodies runs.
                        if (ObjOldEvent.What == "RE" && ObjOldEvent.OldPath.EndsWith(".tmp") && ObjOldEvent.NewPath == ObjNewEvent.NewPath && ObjNewEvent.What == "MS")
                        {
                            ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");
                            if (Math.Abs(DateTime.Parse(ObjNewEvent.dateTime).Subtract(DateTime.Parse(ObjOldEvent.dateTime)).TotalSeconds) <= 2)
                                if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                    if (ObjNewEvent.Status == ObjOldEvent.Status)
                                        if (ObjNewEvent.Where == ObjOldEvent.Where)
                                            if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                                            {
                                                ObjNewEvent.What = "MD";
                                                ObjNewEvent.OldPath = "";
                                                ObjOldEvent = ObjNewEvent;
                                                return false;
                                            }
                        }
                        else if(ObjOldEvent.What =="MS" && ObjNewEvent.What =="RE" && ObjOldEvent.NewPath.EndsWith(".tmp"))
                        {
                            ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");
                            if (Math.Abs(DateTime.Parse(ObjNewEvent.dateTime).Subtract(DateTime.Parse(ObjOldEvent.dateTime)).TotalSeconds) <= 2)
                                if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                    if (ObjNewEvent.Status == ObjOldEvent.Status)
                                        if (ObjNewEvent.Where == ObjOldEvent.Where)
                                            if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                            
                                    {
                                        // NewPath takes the rename's old name, so the merged MD is
                                        // reported under the name the file had before the rename.
                                        ObjNewEvent.NewPath = ObjNewEvent.OldPath;
                                        ObjNewEvent.What = "MD";
                                        ObjNewEvent.OldPath = "";
                                        ObjOldEvent = ObjNewEvent;
                                        // A true bRValid, when passed to BisMultipleModifyEx,
                                        // makes that method return false before any lookup.
                                        bRValid = true;
                                        return false;
                                    }
                        }
                        else if (ObjNewEvent.What.Contains("MS") && ObjOldEvent.What == "Modify")
                        {
                            ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");
                            if (Math.Abs(DateTime.Parse(ObjNewEvent.dateTime).Subtract(DateTime.Parse(ObjOldEvent.dateTime)).TotalSeconds) <= 2)
                                if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                    if (ObjNewEvent.Status == ObjOldEvent.Status)
                                        if (ObjNewEvent.NewPath == ObjOldEvent.NewPath)
                                            if (ObjNewEvent.Where == ObjOldEvent.Where)
                                                if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                            {
                                ObjOldEvent = ObjNewEvent;
                                return true;
                            }
                        }
                        else if (ObjNewEvent.What.Contains("DE") && ObjOldEvent.What == "Delete")
                        {
                            ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");
                            if (Math.Abs(DateTime.Parse(ObjNewEvent.dateTime).Subtract(DateTime.Parse(ObjOldEvent.dateTime)).TotalSeconds) < 1)
                                if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                    if (ObjNewEvent.NewPath == ObjOldEvent.NewPath)
                                        if (ObjNewEvent.Where == ObjOldEvent.Where)
                                            if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                            {
                                ObjOldEvent = ObjNewEvent;
                                return true;
                            }
                        }
                        else if (ObjOldEvent.What == "RD" || ObjOldEvent.What == "Read" || ObjOldEvent.What =="RU" || ObjOldEvent.What == "Content View" )
                        {
                            if (ObjNewEvent.What == "CR")
                                if (ObjNewEvent.NewPath == ObjOldEvent.NewPath)
                                    if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                        if (ObjNewEvent.Status == ObjOldEvent.Status)
                                            if (ObjNewEvent.Where == ObjOldEvent.Where)
                                                if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                            {
                                ObjOldEvent = ObjNewEvent;
                                return true;
                            }
                        }
                    }


                    // Only RE followed by RE gets here, after the equal-code test at the top
                    // failed, for example because NewPath differs. The stored rename must target a
                    // .tmp name and the two must be under one second apart; the new event then
                    // becomes an MD with its NewPath kept, and bRValid is set.
                    if (ObjOldEvent.What == "RE" && ObjNewEvent.What == "RE" && ObjOldEvent.NewPath.EndsWith(".tmp"))
                    {
                        ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");
                            if (Math.Abs(DateTime.Parse(ObjNewEvent.dateTime).Subtract(DateTime.Parse(ObjOldEvent.dateTime)).TotalSeconds) < 1)
                                if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                    if (ObjNewEvent.Status == ObjOldEvent.Status)
                                        if (ObjNewEvent.Where == ObjOldEvent.Where)
                                            if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                                            {
                                                ObjNewEvent.What = "MD";
                                                ObjNewEvent.OldPath = "";
                                                ObjOldEvent = ObjNewEvent;
                                                bRValid = true;
                                                return false;                                       
                                            }
                    }

                    // A !FOP right after !FRE or Rename is a duplicate only when the timestamps
                    // are the same text. Since the new event's dateTime is not normalized, it must
                    // already be in the stripped form (no apostrophes, space separator) to match;
                    // NewPath is not compared.
                    if (ObjNewEvent.What == "!FOP")
                    {
                        if (ObjOldEvent.What == "!FRE" || ObjOldEvent.What == "Rename")
                        {
                            ObjOldEvent.dateTime = ObjOldEvent.dateTime.Replace("'", "").Replace("T", " ");
                            if (ObjNewEvent.dateTime == ObjOldEvent.dateTime)
                                if (ObjNewEvent.bIsDir == ObjOldEvent.bIsDir)
                                    if (ObjNewEvent.Status == ObjOldEvent.Status)
                                        if (ObjNewEvent.Where == ObjOldEvent.Where)
                                            if (ObjNewEvent.UserName == ObjOldEvent.UserName)
                            {
                                ObjOldEvent = ObjNewEvent;
                                return true;
                            }
                        }
                    }
                }
                // No pairing matched, so the new event becomes the baseline and false is returned.
                // An exception skips this line, so ObjOldEvent keeps the older event.
                ObjOldEvent = ObjNewEvent;
            }
            catch (Exception ex)
            {
                // The error is only logged to the file server's error file path; the method then
                // returns false.
                m_ObjCommonTasks.WriteNetAppLog("catch bIsDuplicateEvent Error -> " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }

            return bIsDuplicate;
        }


        /// <summary>
        /// Checks whether the new event pairs with a stored entry in IExtAttributeList for the same
        /// path and takes that entry out when it does. The result is true for a repeat and false
        /// when the event carries a security change, when nothing matches, or on any exception.
        /// </summary>
        public bool BisMultipleModify(CEventDetail ObjNewEvent)
        {
            bool bIsMultipleModify = false;
            var results = new List<CEventDetail>();
            CEventDetail objOldEvent = null;
            try
            {
                if (IExtAttributeList.Count > 0)
                {
                    // Candidates are selected by exact NewPath, so the later Contains test on the
                    // same field holds for any non-null path.
                    results = IExtAttributeList.Where(Ev => Ev.NewPath == ObjNewEvent.NewPath).ToList();

                    if (results.Count() > 0)
                    {
                        // Takes the final match in list order, not the latest by time; its
                        // dateTime is normalized in place inside the stored list.
                        objOldEvent = results.Last();
                        objOldEvent.dateTime = objOldEvent.dateTime.Replace("'", "").Replace("T", " ");

                        DateTime.Parse(ObjNewEvent.dateTime).Subtract(DateTime.Parse(objOldEvent.dateTime));
                        if (ObjNewEvent.bIsDir == objOldEvent.bIsDir)
                            if (ObjNewEvent.NewPath.Contains(objOldEvent.NewPath))
                                if (ObjNewEvent.Status == objOldEvent.Status)
                                    if (ObjNewEvent.Where == objOldEvent.Where)
                                        if (ObjNewEvent.UserName == objOldEvent.UserName)
                                        {
                                            // The matched entry is taken out of IExtAttributeList
                                            // before either result is returned.
                                            IExtAttributeList.Remove(objOldEvent);

                                            // A non-null NewSecurity that differs from OldSecurity
                                            // gives false; with NewSecurity null, or equal to
                                            // OldSecurity, the result is true.
                                            if (ObjNewEvent.NewSecurity != null && ObjNewEvent.NewSecurity != ObjNewEvent.OldSecurity)
                                                return false;
                                            else
                                                return true;
                                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("catch BisMultipleModify Error -> " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            return bIsMultipleModify;
        }


        /// <summary>
        /// Finds the latest stored event with the same path in IREExtAttributeList, without
        /// removing it, and reports whether the new event falls inside a time window of it: bValid
        /// demands the same instant, otherwise the window is under five seconds.
        /// </summary>
        public bool BisMultipleModifyEx(CEventDetail ObjNewEvent, bool bValid, bool bRValid)
        {
            bool bIsMultipleModify = false;
            try
            {
                // bRValid true returns false before any lookup.
                if (bRValid==true)
                {
                    return false;
                }
                if (bValid == true)
                {
                    if (IREExtAttributeList.Count > 0)
                    {
                        // Ordering uses the raw dateTime strings, so it is chronological only when
                        // every entry uses the same fixed-width format; Last() then picks the
                        // greatest string. The query is deferred and runs again for Count() and
                        // Last().
                        var results = IREExtAttributeList.Where(Ev => Ev.NewPath == ObjNewEvent.NewPath).OrderBy(Ev => Ev.dateTime);
                        if (results.Count() > 0)
                        {
                            CEventDetail objOldEvent = results.Last();
                            objOldEvent.dateTime = objOldEvent.dateTime.Replace("'", "").Replace("T", " ");

                            // Signed difference, new minus old, unlike the absolute value used in
                            // bIsDuplicateEvent.
                            TimeSpan diff = (DateTime.Parse(ObjNewEvent.dateTime) - DateTime.Parse(objOldEvent.dateTime));
                            // With bValid true both events must fall on the same instant: a
                            // difference of 0.5 s already fails.
                            if (diff.TotalSeconds == 0)
                                if (ObjNewEvent.bIsDir == objOldEvent.bIsDir)
                                    if (ObjNewEvent.NewPath.Contains(objOldEvent.NewPath))
                                        if (ObjNewEvent.Status == objOldEvent.Status)
                                            if (ObjNewEvent.Where == objOldEvent.Where)
                                                if (ObjNewEvent.UserName == objOldEvent.UserName)
                                                {
                                                    return true;
                                                }
                        }
                    }
                }
                else
                {
                    if (IREExtAttributeList.Count > 0)
                    {
                        var results = IREExtAttributeList.Where(Ev => Ev.NewPath == ObjNewEvent.NewPath).OrderBy(Ev => Ev.dateTime);
                        if (results.Count() > 0)
                        {
                            CEventDetail objOldEvent = results.Last();
                            objOldEvent.dateTime = objOldEvent.dateTime.Replace("'", "").Replace("T", " ");

                            TimeSpan diff = (DateTime.Parse(ObjNewEvent.dateTime) - DateTime.Parse(objOldEvent.dateTime));
                            // Without bValid any difference under five seconds passes, including
                            // negative ones: an old event at 10:00:03 and a new one at 10:00:00
                            // give -3 s and match, as does a new event hours earlier.
                            if (diff.TotalSeconds < 5)
                                if (ObjNewEvent.bIsDir == objOldEvent.bIsDir)
                                    if (ObjNewEvent.NewPath.Contains(objOldEvent.NewPath))
                                        if (ObjNewEvent.Status == objOldEvent.Status)
                                            if (ObjNewEvent.Where == objOldEvent.Where)
                                                if (ObjNewEvent.UserName == objOldEvent.UserName)
                                                {
                                                    return true;
                                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_ObjCommonTasks.WriteNetAppLog("catch BisMultipleModify Error -> " + ex.Message, m_FileServerInfo.FileServerIPOrName, OperatingSystem.NetApp, m_FileServerInfo.str_ErrorFilePath);
            }
            // Reached when no candidate matches; the stored list is unchanged apart from the
            // normalized timestamp of the inspected entry.
            return bIsMultipleModify;

        }
        #endregion

    }
}
