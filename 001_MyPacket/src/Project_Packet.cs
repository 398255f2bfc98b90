/*
 * Defines the serializable data shapes and shared enums exchanged in an upload workflow: content
 * items, upload tasks, and small packet structs that wrap them or carry settings and folder names.
 * Content and UploadTask refer to other contents by Guid lists rather than by object references,
 * so each object serializes on its own. Progress for both is tracked with the same ProgressStatus
 * enum. The packet types carry data only and contain no logic beyond field-setting constructors.
 */
using System;
using System.Collections.Generic;

namespace MyPacket
{
    public class Packet
    {
        /// <summary>
        /// 1024 * 8 evaluates to 8192; the class holds only this constant.
        /// </summary>
        public const int Size = 1024 * 8;
    }


    [Serializable]
    public class Content
    {
        // ID
        // Upload content의 ID.
        // 1. 작업 루트 폴더
        // 2. Dest folder info
        // 3. 진행 상황
        // 4. 압축 파일 명

        public Guid _ID;
        /// <summary>
        /// Read-only property over the public _ID field, so a Content's identity can only be
        /// assigned by writing _ID directly.
        /// </summary>
        public Guid ID
        {
            get
            {
                return _ID;
            }
        }
        /// <summary>
        /// ParentID and SubList link contents to each other by Guid, not by reference, so a
        /// serialized Content holds no nested Content objects.
        /// </summary>
        public Guid ParentID;
        public ContentType Type;
        public ProgressStatus Status;
        public long CurrentSize;
        public long TotalSize;
        public long TotalTime;

        public String Source;
        public String Dest;

        public List<string> ZipList;

        public List<Guid> SubList;
    }

    [Serializable]
    public class NewTask_Packet
    {
        public Guid ID;
        public string TaskName;
        public string Country;
        public string RemoteFolder;
        public List<Guid> ContentList;

        public NewTask_Packet(String task)
        { TaskName = task; }
    }

    [Serializable]
    public struct UpdateTaskView_Packet
    {
        /// <summary>
        /// Because obj is typed object, the value it holds must itself be serializable for this
        /// packet to serialize; the same holds for RemoveNode_Packet.
        /// </summary>
        public object obj;
        public UpdateTaskView_Packet(object o)
        {
            obj = o;
        }
    }

    [Serializable]
    public struct RemoveNode_Packet
    {
        public object obj;
        public RemoveNode_Packet(object o)
        {
            obj = o;
        }
    }

    [Serializable]
    public class UploadTask
    {
        public Guid ID;
        public bool Paused;

        public int CopyCount;
        public int CompressCount;
        public int UploadingCount;
        public int FinishCount;

        public long CurrentSize;
        public long TotalSize;
        public long UploadTime;

        public ProgressStatus Status;

        public string TaskName;
        public string Country;
        public string RemoteFolder;
        public List<Guid> ContentList;

        /// <summary>
        /// The int totalsize widens into the long TotalSize. Only the name fields, ID, FinishCount,
        /// Status and TotalSize are set here, so ContentList stays null and the other counters stay
        /// zero.
        /// </summary>
        public UploadTask(Guid id, string task, string country, string folder, int totalsize)
        {
            TaskName = task;
            Country = country;
            RemoteFolder = folder;
            ID = id;
            FinishCount = 0;
            Status = ProgressStatus.EM_NOTUPLOAD;
            TotalSize = totalsize;
        }

        /// <summary>
        /// Leaves every field at its default, so Status reads as EM_NONE (0) rather than
        /// EM_NOTUPLOAD.
        /// </summary>
        public UploadTask()
        {
        }
    }

    [Serializable]
    public struct AddContent_Packet
    {
        public Content content;
    }

    [Serializable]
    public struct AddTask_Packet
    {
        public UploadTask Task;
    }

    [Serializable]
    public struct CheckUploadFolder_Packet
    {
        public string FolderPath;
    }

    public enum ContentType
    {
        /// <summary>
        /// With EM_NONE at -1, EM_FULLCLIENT is 0 and the following names count up to EM_OTHER at
        /// 10.
        /// </summary>
        EM_NONE = -1,
        EM_FULLCLIENT = 0,
        EM_SLIMCLIENT,
        EM_CLIENTPATCH,
        EM_GLOBALDB,

        EM_BINARY,
        EM_DATAFDB,
        EM_LUAFDB,
        EM_MODELFDB,
        EM_WDB,
        EM_RESOURCE,
        EM_OTHER,
    }

    public enum ProgressStatus
    {
        EM_CANCEL = -1,
        EM_NONE = 0,
        EM_NOTUPLOAD,
        EM_DBBACKUP,
        EM_COPYING,
        EM_COPIED,
        EM_NOTCOPY,
        EM_COMPRESSING,
        EM_COMPRESSED,
        EM_UPLOADING,
        EM_REUPLOAD,
        /// <summary>
        /// Counting up from EM_CANCEL = -1 makes EM_REUPLOAD 9, so EM_FINISH is 15 and the error
        /// states run from 16 to 19. Values 10 to 14 have no name, and every error value is greater
        /// than EM_FINISH.
        /// </summary>
        EM_FINISH = EM_REUPLOAD + 6,
        EM_DBBACKUP_ERROR = EM_REUPLOAD + 7,
        EM_COPY_ERROR,
        EM_COMPRESS_ERROR,
        EM_UPLOAD_ERROR
    }

    [Serializable]
    public struct RemoveTask_Packet
    {
        public UploadTask Task;
    }

    [Serializable]
    public struct ReturnCorrectFolderName_Packet
    {
        public string FolderName;
    }

    [Serializable]
    public struct ReturnInitailData_Packet
    {
        public string ClientRootDir;
        public string ServerRootDir;
        public string[] DestList;
    }

    /// <summary>
    /// This struct has no fields, so only its type tells the request apart; the same holds for
    /// RequestSetting_Packet and FinishAddNodes_Packet.
    /// </summary>
    [Serializable]
    public struct RequestCurrentTasks_Packet
    {
    }

    [Serializable]
    public struct RequestSetting_Packet
    {
    }

    [Serializable]
    public struct FinishAddNodes_Packet
    {
    }

    [Serializable]
    public struct ReturnServerList_Packet
    {
        public string LocalServerName;
        public string BinaryPath;
        public string ResourcePath;
    }


}
