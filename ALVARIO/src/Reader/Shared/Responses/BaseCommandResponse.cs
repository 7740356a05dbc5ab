/*
 * Base for command replies that carry a ResponseStatus and an error text. T is the concrete reply
 * type itself, so PopulateDeserializedData and Equals work on that type. Derived replies extend
 * the hash and equality by calling these base versions first.
 */
using System;
using System.Text;
using ALVARIO.Reader.Shared.Helpers;
using ALVARIO.Reader.Shared.Enums;
using ALVARIO.Reader.Shared.Interfaces;
using ALVARIO.Reader.Shared.Requests;

namespace ALVARIO.Reader.Shared.Responses
{
	internal abstract class BaseCommandResponse<T> : Base64Serializable<T>, IResponseStatus where T : BaseCommandResponse<T>
	{
		public ResponseStatus Status { get; set; }
		public String Error { get; set; }

		public BaseCommandResponse()
		{ }

		public BaseCommandResponse(string serialized) : base(serialized)
		{ }

		public BaseCommandResponse(byte[] serializedByteArray) : base(serializedByteArray)
		{ }

		/// <summary>
		/// Turns a thrown exception into an Error status that carries only the exception's message.
		/// </summary>
		public BaseCommandResponse(Exception e)
		{
			Status = ResponseStatus.Error;
			Error = e.Message;
		}

		public BaseCommandResponse(ResponseStatus status, string error)
		{
			Status = status;
			Error = error;
		}

		public BaseCommandResponse(T t)
		{
			Status = t.Status;
			Error = t.Error;
		}

		public override void PopulateDeserializedData(T t)
		{
			Status = t.Status;
			Error = t.Error;
		}

		public override int GetHashCode()
		{
			StringBuilder b = new StringBuilder();
			b.AppendLine(Status.ToString());
			b.AppendLine(Error);

			return b.ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			T c = (T)obj;

			if (Status.Equals(c.Status))
			{
				// Error strings compare by value with ==, and two null errors count as equal.
				if (Error == c.Error)
				{
					return true;
				}
			}

			return false;
		}
	}
}
