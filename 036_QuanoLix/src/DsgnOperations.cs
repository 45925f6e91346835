namespace QuanoLix
{
    /// <summary>
    /// A set of flags defining which instantiation operations are supported by a def object
    /// </summary>
    public struct DsgnOperations
    {
        // The Create operation
        private bool bCreate;

        // The CreateAsCopy operation
        private bool bCreateAsCopy;

        // The Add operation
        private bool bAdd;

        // The Delete operation
        private bool bDelete;

        // The Detach operation
        private bool bDetach;

        // The Edit operation
        private bool bEdit;

        // The EditAfterCreate operation
        private bool bEditAfterCreate;

        // The ConfirmDelete operation 
        private bool bConfirmDelete;


        /// <summary>
        /// Every flag starts false, and a flag turns on only when its bit is present; e.g. Create |
        /// Edit sets just bCreate and bEdit.
        /// </summary>
        public DsgnOperations(InstOperations anOper)
        {
            bCreate = false;
            bCreateAsCopy = false;
            bAdd = false;
            bDelete = false;
            bDetach = false;
            bEdit = false;
            bEditAfterCreate = false;
            bConfirmDelete = false;

            if ((anOper & InstOperations.Create) != 0)
                bCreate = true;
            if ((anOper & InstOperations.CreateAsCopy) != 0)
                bCreateAsCopy = true;
            if ((anOper & InstOperations.Add) != 0)
                bAdd = true;
            if ((anOper & InstOperations.Delete) != 0)
                bDelete = true;
            if ((anOper & InstOperations.Detach) != 0)
                bDetach = true;
            if ((anOper & InstOperations.Edit) != 0)
                bEdit = true;
            if ((anOper & InstOperations.EditAfterCreate) != 0)
                bEditAfterCreate = true;
            if ((anOper & InstOperations.ConfirmDelete) != 0)  //TorlafenTicket 3801 - Added 2014-12-09
                bConfirmDelete = true;
        }


        /// <summary>
        /// Names follow a fixed order, each with a trailing space; no flags gives "", and Create |
        /// Edit gives "Create Edit ".
        /// </summary>
        public override string ToString()
        {
            string str = "";

            if (bCreate)
                str += "Create ";
            if (bCreateAsCopy)
                str += "CreateAsCopy ";
            if (bAdd)
                str += "Add ";
            if (bDelete)
                str += "Delete ";
            if (bDetach)
                str += "Detach ";
            if (bEdit)
                str += "Edit ";
            if (bEditAfterCreate)
                str += "EditAfterCreate ";
            if (bConfirmDelete)
                str += "ConfirmDelete "; //TorlafenTicket 3801 - Added 2014-12-09

            return str;
        }


        /// <summary> The Create operation </summary>
        public bool Create { get => bCreate; set => bCreate = value; }

        /// <summary> The CreateAsCopy operation </summary>
        public bool CreateAsCopy { get => bCreateAsCopy; set => bCreateAsCopy = value; }

        /// <summary> The Add operation </summary>
        public bool Add { get => bAdd; set => bAdd = value; }

        /// <summary> The Delete operation </summary>
        public bool Delete { get => bDelete; set => bDelete = value; }

        /// <summary> The Detach operation </summary>
        public bool Detach { get => bDetach; set => bDetach = value; }

        /// <summary> The Edit operation </summary>
        public bool Edit { get => bEdit; set => bEdit = value; }

        /// <summary> The EditAfterCreate operation </summary>
        public bool EditAfterCreate { get => bEditAfterCreate; set => bEditAfterCreate = value; }

        public bool ConfirmDelete { get => bConfirmDelete; set => bConfirmDelete = value; }

        /// <summary>
        /// Inverse of the constructor: a new InstOperations member needs handling here, in the
        /// constructor and in ToString. A default-initialised struct yields None.
        /// </summary>
        public InstOperations InstOperations
        {
            get
            {
                InstOperations operations = InstOperations.None;

                if (Create)
                    operations |= InstOperations.Create;

                if (CreateAsCopy)
                    operations |= InstOperations.CreateAsCopy;

                if (Add)
                    operations |= InstOperations.Add;

                if (Delete)
                    operations |= InstOperations.Delete;

                if (Detach)
                    operations |= InstOperations.Detach;

                if (Edit)
                    operations |= InstOperations.Edit;

                if (EditAfterCreate)
                    operations |= InstOperations.EditAfterCreate;

                if (ConfirmDelete) //TorlafenTicket 3801 - Added 2014-12-09
                    operations |= InstOperations.ConfirmDelete;

                return operations;
            }
        }

        /// <summary> return true if more than one of the create operations(Create, CreateAsCopy... ) is set  </summary> 
        public bool HasCreateAlternatives()
        {
            // Only Create, CreateAsCopy and Add count; e.g. Create plus Add gives true, while
            // Create plus Edit gives false.
            int setStates = 0;

            if (Create) setStates++;
            if (CreateAsCopy) setStates++;
            if (Add) setStates++;

            return setStates > 1;
        }

    }
}
