/*
 * Validates that a string's length or a collection's element count lies within inclusive bounds.
 * Other types, including null, throw NotSupportedException, so callers must apply it only to
 * strings or collections. With bounds 1 and 16, "" fails, "abc" passes, and a 17-element list
 * fails.
 */
namespace Calsatra.SeaConfig.Core.Misc
{
    using System;
    using System.Collections;
    using Driver.AD2CP.Validator;

    public class LengthRangeCondition : ICondition
    {
        private readonly int maxLength;
        private readonly int minLength;

        public LengthRangeCondition(int minLength, int maxLength)
        {
            this.minLength = minLength;
            this.maxLength = maxLength;
        }

        public bool Validate<T>(T obj)
        {
            if(obj is string)
            {
                if(obj.ToString().Length >= minLength && obj.ToString().Length <= maxLength)
                {
                    return true;
                }
                return false;
            }

            if(obj is ICollection)
            {
                if((obj as ICollection).Count >= minLength && (obj as ICollection).Count <= maxLength)
                {
                    return true;
                }
                return false;
            }

            throw new NotSupportedException();
        }

        public int MaxLength => maxLength;
        public int MinLength => minLength;
    }
}
