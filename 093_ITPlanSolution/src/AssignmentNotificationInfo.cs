/*
 * Holds the people and object references for one assignment notification: the reference given at
 * construction, the creator, the assignee and the referenced object, all set by callers through
 * properties, while FullValid reports whether enough is present to send mail.
 */
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// Stores information needed for sending notifications
	/// about assignment.
	/// </summary>
	public class AssignmentNotificationInfo
	{
		private AlfaCore.PersonInfo creator;
		private AlfaCore.PersonInfo assignedTo;
		private QuanoLix.AlfaReference reference;
		private QuanoLix.AlfaReference objectReference;

		public AssignmentNotificationInfo(QuanoLix.AlfaReference aRef)
		{
			this.reference = aRef;
		}

		public AlfaCore.PersonInfo Creator
		{
			get { return this.creator; }
			set { this.creator = value; }
		}

		public AlfaCore.PersonInfo AssignedTo
		{
			get { return this.assignedTo; }
			set { this.assignedTo = value; }
		}

		public QuanoLix.AlfaReference Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		public QuanoLix.AlfaReference ObjectReference
		{
			get { return objectReference; }
			set { objectReference = value; }
		}

		/// <summary>
		/// True only when creator and assignee are both set with a non-empty e-mail address and
		/// ObjectReference is not empty; the Reference passed to the constructor plays no part in
		/// this check.
		/// </summary>
		public bool FullValid
		{
			get
			{
				if( this.creator != null &&
					this.creator.EMail != "" &&
					this.assignedTo != null &&
					this.assignedTo.EMail != "" &&
					!this.objectReference.IsEmpty )
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

	}
}
