/*
 * Provides one lazily created holder of three FsOperation queues, which callers read and modify
 * directly through its public fields.
 */
using System.Collections.Generic;
using ActiveProtect.Filesystem.Watcher;

namespace ActiveProtect.Common
{
    public class FileQueue
    {
        /// <summary>
        /// Creating the queues here means each one already exists when Instance first returns the
        /// holder.
        /// </summary>
        private FileQueue()
        {
            ChangedFileQueue = new Queue<FsOperation>();
            NewFileQueue = new Queue<FsOperation>();
            ProbablyClean = new Queue<FsOperation>();
        }

        private static FileQueue _instance;

        public static FileQueue Instance
        {
            get { return _instance ?? (_instance = new FileQueue()); }
        }

        public Queue<FsOperation> ChangedFileQueue;
        public Queue<FsOperation> ProbablyClean;
        public Queue<FsOperation> NewFileQueue;

    }
}
