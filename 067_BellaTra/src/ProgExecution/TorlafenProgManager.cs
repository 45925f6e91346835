/*
 * Keeps in-memory lists of program jobs and batches and mirrors each create, update, delete,
 * attach and detach into the model source. Each write opens an in-memory transaction, records any
 * exception from the work, ends the transaction with a flag telling whether the work succeeded,
 * and rethrows, an exception from ending the transaction replacing the first one. The local lists
 * change only after that succeeds, so a failed call leaves them as they were. Init loads jobs
 * only; Batches is filled here only by CreateBatch.
 */
namespace BellaTra.ProgExecution
{
    using QuanoLix;
    using AlfaCore;
    using AlfaRest;
    using System;
    using System.Reflection;

    public class AlfaProgManager
    {
        private AlfaModelSource ms;
        private AlfaProgJobArray jobs = new AlfaProgJobArray();
        private AlfaProgBatchArray batches = new AlfaProgBatchArray();

        public AlfaProgManager(AlfaModelSource aModelSource)
        {
            this.ms = aModelSource;
        }

        public AlfaModelSource ModelSource
        {
            get { return ms; }
        }

        public AlfaProgJobArray Jobs
        {
            get { return jobs; }
        }

        public AlfaProgBatchArray Batches
        {
            get { return batches; }
        }

        /// <summary>
        /// Empties Jobs, finds the job class (throwing if it is missing), queries all its rows,
        /// loads their instances and turns each one found into a job. With no data set or no rows
        /// it returns after clearing, leaving Jobs empty; null instances are skipped.
        /// </summary>
        public void Init()
        {
            Clear();

            AlfaInstArray progJobs = new AlfaInstArray(100);

            AlfaClass cls = this.ms.FindClassByName(AlfaProgJob.AlfaClass);
            if (cls == null)
                throw new Exception(Tr.Translate("The class has not been found: ") + AlfaProgJob.AlfaClass);

            AlfaSql sql = new AlfaSql(cls.Name, "", "");
            AlfaDataSet dataSet = this.ms.GetDataSet(sql.GetQuery());
            if ((dataSet == null) || (dataSet.Count == 0))
                return;

            AlfaInstRefArray refs = new AlfaInstRefArray(dataSet.GetRowsReferences());

            this.ms.GetActualInstances(refs, false);
            for (int i = 0; i < refs.Count; i++)
            {
                AlfaInstance inst = refs[i].Instance;
                if (inst != null)
                {
                    AlfaProgJob job = new AlfaProgJob();
                    job.ReadFromDB(inst);

                    this.jobs.Add(job);
                }
            }
            this.ms.FlushClassInstances(cls);
        }

        /// <summary>
        /// Clears jobs only; Batches is left as it is.
        /// </summary>
        public void Clear()
        {
            this.jobs.Clear();
        }

        /// <summary>
        /// ОБРАБОТКА С ПОМОЩЬЮ ОТДЕЛЬНОГО ПОТОКА
        /// </summary>
        public void ExecuteJob(AlfaProgJob aProgJob)
        {
            // The job's parameter string and a fresh ErrorState are the two arguments handed to
            // the worker with the assembly, class and method names; the method returns as soon as
            // the worker is started and does not read err afterwards.
            ErrorState err = new ErrorState();
            // Параметры запуска
            object[] parms = { aProgJob.Parameters, err };

            AlfaProcessWorker moScanThread = new AlfaProcessWorker(aProgJob.AssemblyName, aProgJob.ClassName, aProgJob.MethodName, parms);
            moScanThread.StartInTheard();
        }

        /// <summary>
        /// Stores a new job and appends it to Jobs; a job that already has a reference is left
        /// untouched, so a second call stores nothing.
        /// </summary>
        public void CreateJob(AlfaProgJob aJob)
        {
            if (!aJob.Reference.IsEmpty)
                return;

            Exception exc = null;
            this.ms.StartInMemoryTransaction(true);
            try
            {
                AlfaClass cls = this.ms.FindClassByName(AlfaProgJob.AlfaClass);
                if (cls == null)
                    throw new Exception(Tr.Translate("The class has not been found: ") + AlfaProgJob.AlfaClass);

                AlfaInstance inst = this.ms.CreateInstance(cls);
                if (inst == null)
                    throw new Exception(Tr.Translate("Cannot create the instance of the class: ") + AlfaProgJob.AlfaClass);

                // Makes the name unique by appending a counter to the original name: if Jobs
                // contains "Job" and "Job1", the loop tries "Job1", then "Job2", and stops there.
                // The new name stays on the job even if a later step fails.
                int i = 1;
                string name = aJob.Name;
                while (jobs.Contains(name))
                    name = aJob.Name + (i++).ToString();
                aJob.Name = name;

                aJob.SaveIntoDB(inst);
            }
            catch (Exception e)
            {
                exc = e;
            }
            finally
            {
                try
                {
                    this.ms.EndInMemoryTransaction(exc == null, false);
                }
                catch (Exception e)
                {
                    exc = e;
                }
            }

            if (exc != null)
                throw exc;
            // Reached only when storing and ending the transaction both succeeded.
            jobs.Add(aJob);
        }

        /// <summary>
        /// An unstored job is created instead; a stored one is fetched for editing by reference and
        /// rewritten, and a missing instance fails with the accessor's error text.
        /// </summary>
        public void UpdateJob(AlfaProgJob aJob)
        {
            if (aJob.Reference.IsEmpty)
            {
                CreateJob(aJob);
                return;
            }
            Exception exc = null;
            this.ms.StartInMemoryTransaction(true);
            try
            {
                AlfaInstanceAccessor accessor = new AlfaInstanceAccessor(this.ms);
                AlfaInstance inst = accessor.GetInstanceForEdit(aJob.Reference, true);
                if (inst == null) throw new Exception(Tr.Translate("Cannot write the instance: ") + accessor.Error);

                aJob.SaveIntoDB(inst);
            }
            catch (Exception e)
            {
                exc = e;
            }
            finally
            {
                try
                {
                    this.ms.EndInMemoryTransaction(exc == null, false);
                }
                catch (Exception e)
                {
                    exc = e;
                }
            }

            if (exc != null)
                throw exc;
        }

        /// <summary>
        /// Deletes the stored job, then removes it from Jobs and detaches it from every batch
        /// holding it. Each detach runs in its own transaction after the delete has ended, so if
        /// one throws, the job is already gone from the store and from Jobs while later batches
        /// still hold it.
        /// </summary>
        public void DeleteJob(AlfaProgJob aJob)
        {
            this.ms.StartInMemoryTransaction(true);
            Exception exc = null;
            try
            {
                this.ms.DeleteInstance(aJob.Reference);
            }
            catch (Exception e)
            {
                exc = e;
            }
            finally
            {
                try
                {
                    this.ms.EndInMemoryTransaction(exc == null, false);
                }
                catch (Exception e)
                {
                    exc = e;
                }
            }
            if (exc != null)
                throw exc;

            jobs.RemoveObject(aJob);

            for (int i = 0; i < batches.Count; i++)
            {
                AlfaProgBatch batch = batches[i];
                if (batch.Jobs.ContainsObject(aJob))
                    DetachJob(aJob, batch);
            }
        }

        /// <summary>
        /// Unlike CreateJob, the name is made unique before the transaction starts, with the same
        /// counter scheme checked against Batches.
        /// </summary>
        public void CreateBatch(AlfaProgBatch aBatch)
        {
            if (!aBatch.Reference.IsEmpty)
                return;      // Уже.

            int i = 1;
            string name = aBatch.Name;
            while (batches.Contains(name))
                name = aBatch.Name + (i++).ToString();
            aBatch.Name = name;

            this.ms.StartInMemoryTransaction(true);
            Exception exc = null;
            try
            {
                AlfaClass cls = this.ms.FindClassByName(AlfaProgBatch.AlfaClass);
                if (cls == null)
                    throw new Exception(Tr.Translate("The class has not been found: ") + AlfaProgBatch.AlfaClass);

                AlfaInstance inst = this.ms.CreateInstance(cls);
                if (inst == null)
                    throw new Exception(Tr.Translate("Cannot create the instance of the class: ") + AlfaProgBatch.AlfaClass);

                if (batches.Contains(aBatch.Name))
                    throw new Exception(Tr.Translate("The name is already used. Please enter another name."));

                aBatch.SaveIntoDB(inst);
            }
            catch (Exception e)
            {
                exc = e;
            }
            finally
            {
                try
                {
                    this.ms.EndInMemoryTransaction(exc == null, false);
                }
                catch (Exception e)
                {
                    exc = e;
                }
            }
            if (exc != null)
                throw exc;

            batches.Add(aBatch);
        }

        /// <summary>
        /// Same shape as UpdateJob: an unstored batch goes to CreateBatch, a stored one is
        /// rewritten in place, and the Batches list is not touched.
        /// </summary>
        public void UpdateBatch(AlfaProgBatch aBatch)
        {
            if (aBatch.Reference.IsEmpty)
            {
                CreateBatch(aBatch);
                return;
            }

            this.ms.StartInMemoryTransaction(true);

            Exception exc = null;

            try
            {
                AlfaInstanceAccessor accessor = new AlfaInstanceAccessor(this.ms);
                AlfaInstance inst = accessor.GetInstanceForEdit(aBatch.Reference, true);
                if (inst == null) throw new Exception(Tr.Translate("The instance cannot be written") + @": " + accessor.Error);

                aBatch.SaveIntoDB(inst);
            }
            catch (Exception e)
            {
                exc = e;
            }
            finally
            {
                try
                {
                    this.ms.EndInMemoryTransaction(exc == null, false);
                }
                catch (Exception e)
                {
                    exc = e;
                }
            }

            if (exc != null)
                throw exc;
        }

        /// <summary>
        /// Removes the batch from Batches only after the delete's transaction ends without error;
        /// its jobs stay in Jobs.
        /// </summary>
        public void DeleteBatch(AlfaProgBatch aBatch)
        {
            this.ms.StartInMemoryTransaction(true);
            Exception exc = null;
            try
{
                this.ms.DeleteInstance(aBatch.Reference);
            }
            catch (Exception e)
            {
                exc = e;
            }
            finally
            {
                try
                {
                    this.ms.EndInMemoryTransaction(exc == null, false);
                }
                catch (Exception e)
                {
                    exc = e;
                }
            }
            if (exc != null)
                throw exc;

            batches.RemoveObject(aBatch);
        }

        /// <summary>
        /// Adds the job's reference to the batch's ITEMS relation, then to the batch's in-memory
        /// Jobs; this method makes no duplicate check before either add.
        /// </summary>
        public void AttachJob(AlfaProgJob aJob, AlfaProgBatch aBatch)
        {
                this.ms.StartInMemoryTransaction(true);
            Exception exc = null;
            try
            {
                this.ms.AddRelation(aBatch.Reference, "ITEMS", aJob.Reference);
            }
            catch (Exception e)
            {
                exc = e;
            }
            finally
            {
                try
                {
                    this.ms.EndInMemoryTransaction(exc == null, false);
                }
                catch (Exception e)
                {
                    exc = e;
                }
            }
            if (exc != null)
                throw exc;

            aBatch.Jobs.Add(aJob);
        }

        /// <summary>
        /// Adds every job's relation in one transaction; the batch's in-memory Jobs receives the
        /// jobs only if all relations and the transaction's end succeed, so a failure partway adds
        /// none of them locally.
        /// </summary>
        public void AttachJobs(AlfaProgJobArray aJobs, AlfaProgBatch aBatch)
        {
            this.ms.StartInMemoryTransaction(true);
            Exception exc = null;
            try
            {
                for (int i = 0; i < aJobs.Count; i++)
                    this.ms.AddRelation(aBatch.Reference, "ITEMS", aJobs[i].Reference);
            }
            catch (Exception e)
            {
                exc = e;
            }
            finally
            {
                try
                {
                    this.ms.EndInMemoryTransaction(exc == null, false);
                }
                catch (Exception e)
                {
                    exc = e;
                }
            }
            if (exc != null)
                throw exc;

            foreach (AlfaProgJob job in aJobs)
                aBatch.Jobs.Add(job);
        }

        /// <summary>
        /// Removes the relation first and the job from the batch's Jobs only after success;
        /// DeleteJob calls this once per batch that holds the job.
        /// </summary>
        public void DetachJob(AlfaProgJob aJob, AlfaProgBatch aBatch)
        {
            this.ms.StartInMemoryTransaction(true);
            Exception exc = null;
            try
            {
                this.ms.RemoveRelation(aBatch.Reference, "ITEMS", aJob.Reference);
            }
            catch (Exception e)
            {
                exc = e;
            }
            finally
            {
                try
                {
                    this.ms.EndInMemoryTransaction(exc == null, false);
                }
                catch (Exception e)
                {
                    exc = e;
                }
            }
            if (exc != null)
                throw exc;

            aBatch.Jobs.RemoveObject(aJob);
        
        }
    }
}
