/*
 * Defines the three exceptions the save system throws: one for a missing save file or folder, one
 * for a null save id, and one for contents that could not be parsed into the requested save type.
 * Each offers the standard parameterless, message, and message-with-inner-exception constructors
 * and adds nothing else.
 */
using System;

namespace Galnefen.SaveSystem
{
	/// <summary>
	/// Thrown if a save attempted to be accessed doesn't exist.
	/// </summary>
	public class SaveDoesNotExistException : Exception
	{
		public SaveDoesNotExistException() { }
		public SaveDoesNotExistException(string message) : base(message) { }
		public SaveDoesNotExistException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>
	/// Thrown if a save id is invalid.
	/// </summary>
	public class InvalidSaveIdException : Exception
	{
		public InvalidSaveIdException() { }
		public InvalidSaveIdException(string message) : base(message) { }
		public InvalidSaveIdException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>
	/// Thrown if a save requested could not be parsed by the save system. Saves may be malformatted due to invalid JSON contents, or may not match the object currently defined in code.
	/// </summary>
	public class MalformattedSaveException : Exception
	{
		public MalformattedSaveException() { }
		public MalformattedSaveException(string message) : base(message) { }
		public MalformattedSaveException(string message, Exception inner) : base(message, inner) { }
	}
}
