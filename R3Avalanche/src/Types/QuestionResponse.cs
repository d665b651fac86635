/*
 * Records one user's answer to a question: the selected multiple-choice indexes and optional free
 * text, under a fresh Guid. Equality and hashing cover every field, with the index array compared
 * by contents, so two responses are equal only when they share the Id and all answer data.
 */
using System;
using System.Linq;

namespace R3.Avalanche.Types
{
    [Serializable]
    public class QuestionResponse
    {
        public QuestionResponse(string userLogin, string questionId, int[] multiChoiceIndexesSelected)
        {
            // Each construction draws a new Guid and the setter is private, so two separately
            // built responses with identical answers are not equal.
            Id = Guid.NewGuid();
            UserLogin = userLogin;
            QuestionId = questionId;
            MultiChoiceIndexesSelected = multiChoiceIndexesSelected;
        }

        public Guid Id { get; private set; }
        public string UserLogin { get; set; }

        public string QuestionId { get; set; }

        public int[] MultiChoiceIndexesSelected { get; set; }
        public string TextEntered { get; set; }

        /// <summary>
        /// Arrays are compared element by element in order, so {1,2} and {2,1} differ.
        /// </summary>
        protected bool Equals(QuestionResponse other)
        {
            return Id.Equals(other.Id) && string.Equals(UserLogin, other.UserLogin) && string.Equals(QuestionId, other.QuestionId) && MultiChoiceIndexesSelected.SequenceEqual(other.MultiChoiceIndexesSelected) && string.Equals(TextEntered, other.TextEntered);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((QuestionResponse)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = Id.GetHashCode();
                hashCode = (hashCode*397) ^ (UserLogin != null ? UserLogin.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (QuestionId != null ? QuestionId.GetHashCode() : 0);
                // Hashes the array's contents rather than its reference, to match the element-wise
                // Equals. For example, {1,2} folds to ((0*397)^1)*397^2 = 399.
                hashCode = (hashCode*397) ^ (MultiChoiceIndexesSelected != null ? MultiChoiceIndexesSelected.Aggregate(0, (h, i) => (h * 397) ^ i) : 0);
                hashCode = (hashCode*397) ^ (TextEntered != null ? TextEntered.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
