namespace dradelin.Engine.Utility
{
	/// <summary>
	/// The ILabels interface is intended to be implemented by entities or components that have labels
	/// that can be interrogated using algorithms that are not necessarily a managed, concrete type.
	/// </summary>
	public interface ILabels
	{
		/// <summary>
		/// Does the object has a particular label specified as a string?
		/// </summary>
		bool HasLabel( string labelToCheck );
		/// <summary>
		/// Does the object has a particular label specified as a string and, if exclude is true, check labels
		/// to ensure that the entity doesn't have any.
		/// </summary>
		bool HasLabel( bool exclude, string labelToCheck );

		/// <summary>
		/// Does the object has a particular label specified as an integer ID?
		/// </summary>
		bool HasLabelID( int idToCheck );
		/// <summary>
		/// Does the object has a particular label specified as an integer ID and, if exclude is true, check labels
		/// to ensure that the entity doesn't have any.
		/// </summary>
		bool HasLabelID( bool exclude, int idToCheck );

		/// <summary>
		/// Does the object has all of the labels specified by ID?
		/// </summary>
		bool HasLabelIDs( params int[] hashesToCheck );
		/// <summary>
		/// Does the object has all of the labels specified by ID and, if exclude is true, check labels
		/// to ensure that the entity doesn't have any.
		/// </summary>
		bool HasLabelIDs( bool exclude, params int[] hashesToCheck );

		/// <summary>
		/// Does the object has all the labels given in the supplied list?
		/// </summary>
		bool HasLabels( string[] labelsToCheck );
		/// <summary>
		/// Does the object has all the labels given in the supplied list and, if exclude is true, check labels
		/// to ensure that the entity doesn't have any.
		/// </summary>
		bool HasLabels( bool exclude, string[] labelsToCheck );

		/// <summary>
		/// Does the object have all the labels given in the supplied list?
		/// </summary>
		bool HasLabels( params Label[] labelsToCheck );
		/// <summary>
		/// Does the object have all the labels given in the supplied list and, if exclude is true, check labels
		/// to ensure that the entity doesn't have any.
		/// </summary>
		bool HasLabels( bool exclude, params Label[] labelsToCheck );

		/// <summary>
		/// Labels are added and removed only by string; this interface has no add or remove by ID
		/// or Label. A null literal passed to HasLabels is ambiguous between string[] and Label[],
		/// so callers must cast it.
		/// </summary>
		void AddLabel( string newLabel );
		void RemoveLabel( string labelToCheck );
		/// <summary>
		/// This looks up by the same string key that AddLabel takes; Label is also the type the
		/// params HasLabels overloads accept.
		/// </summary>
		Label GetLabel( string labelToCheck );
	}	
}
