/*
 * Evaluates small condition strings against a tree of survey questions and their answers.
 * EvaluateQuery scans a string for tokens shaped like $KEY{PROP OP NUMBER}. An OBJ token picks the
 * question with that id, looking in the root list first and then the whole tree through FindChild.
 * Each later AND or OR token tests that question's answer through EvaluateSqQuery and folds the
 * result into a running value, strictly left to right with no precedence. EvaluateMultipleQueries
 * accepts an item as soon as any one of several such strings is true.
 */
using BrivoRia.Shared.Models;
using RenneRio.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RenneRio.IQL
{
    public static class IQLParser
    {
        /// <summary>
        /// Depth-first search that checks a parent before its children. Called with item null, it
        /// tries each root in turn; with an item, it checks that item and then recurses into its
        /// Children. Returns the first question whose Id equals id in that order, or null if none
        /// has it.
        /// </summary>
        public static SurveyQuestion FindChild(int id, IEnumerable<SurveyQuestion> rootQuestions, SurveyQuestion item = null)
        {
            if (item == null)
            {
                foreach (var q in rootQuestions)
                {
                    var fq = FindChild(id, rootQuestions, q);
                    if (fq != null)
                        return fq;
                }
            }
            else
            {
                if (id == item.Id)
                    return item;
                else
                {
                    foreach (var q in item.Children)
                    {
                        var fq = FindChild(id, rootQuestions, q);
                        if (fq != null)
                            return fq;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Stops at the first query that evaluates true and skips the rest; an empty sequence gives
        /// false.
        /// </summary>
        public static bool EvaluateMultipleQueries(IEnumerable<string> queries, SurveyQuestion item)
        {
            foreach (string query in queries)
            {
                var result = EvaluateQuery(query, item);
                if (result == true)
                    return result;
            }
            return false;
        }
        /// <summary>
        /// A string with no token at all gives true, since returnValue starts true and only AND or
        /// OR tokens change it. An OBJ token whose question is found nowhere ends evaluation with
        /// false at once.
        /// </summary>
        public static bool EvaluateQuery(string query, SurveyQuestion item)
        {
            var returnValue = true;
            // Example: "$OBJ{Q==12}$AND{A==3}" yields two matches, (OBJ, Q, ==, 12) and (AND, A,
            // ==, 3). ">=5" still matches: after ">" finds no digit next, the regex backtracks to
            // the ">=" alternative.
            var pattern = @"\$(\w+){(\w+)+(==|!=|>|<|<=|>=)(\d+)}";
            SurveyQuestion sq = null;
            for (var match = Regex.Match(query, pattern); match.Success; match = match.NextMatch())
            {
                if (match.Groups.Count == 5)
                {
                    // Key and property are upper-cased, so "$obj{q==12}" works the same way.
                    var startingOperator = match.Groups[1].Value.ToUpperInvariant();
                    var objectType = match.Groups[2].Value.ToUpperInvariant();
                    var condition = match.Groups[3].Value;
                    // A number beyond int range throws OverflowException out of this method.
                    var val = int.Parse(match.Groups[4].Value);
                    switch (startingOperator)
                    {
                        case "OBJ":
                            {
                                switch (objectType)
                                {
                                    case "Q":
                                        // For OBJ the operator is ignored, and the number is taken
                                        // as the question id.
                                        sq = item.RootSqList.FirstOrDefault(q => q.Id == val);
                                        break;
                                }
                                if (sq == null)
                                {
                                    sq = FindChild(val, item.RootSqList);
                                    if (sq == null)
                                        return false;
                                }
                                break;
                            }
                        // AND and OR tokens that come before any OBJ has found a question are
                        // skipped.
                        case "AND":
                            {
                                if (sq != null)
                                {
                                    returnValue = returnValue && EvaluateSqQuery(sq, objectType, condition, val);
                                }
                                break;
                            }
                        // While the value is already true, OR leaves it true without running the
                        // test; after a failed AND, a passing OR makes it true again.
                        case "OR":
                            {
                                if (sq != null)
                                {
                                    returnValue = returnValue || EvaluateSqQuery(sq, objectType, condition, val);
                                }
                                break;
                            }
                    }
                }
            }
            return returnValue;
        }
        /// <summary>
        /// Only property "A", the answer, is handled; any other property, or an obj that is not a
        /// SurveyQuestion, gives false. Number and Age questions compare DecimalValue, and other
        /// types compare the chosen Choice's Id. The literal is the left operand, so "A&lt;3" holds
        /// when 3 &lt; answer.
        /// </summary>
        static bool EvaluateSqQuery(object obj, string prop, string op, int val)
        {
            if (obj is SurveyQuestion sq)
            {
                switch (prop)
                {
                    case "A":
                        {
                            if (sq.Answer != null)
                            {
                                if (sq.Question.Type == QuestionType.Number)
                                    return EvaluateQuery(val, sq.Answer.DecimalValue, op);
                                else if (sq.Question.Type == QuestionType.Age)
                                    return EvaluateQuery(val, sq.Answer.DecimalValue, op);
                                else if (sq.Answer.Choice != null)
                                    return EvaluateQuery(val, sq.Answer.Choice.Id, op);
                                else 
                                    return false;
                            }
                            else
                            {
                                // With no answer, only !=, >= and > are true, so a missing answer
                                // acts like a value below every literal.
                                if (op == "!=" || op == ">=" || op == ">")
                                    return true;
                                else
                                    return false;
                            }
                        }
                }
            }
            return false;
        }
        /// <summary>
        /// The same six comparisons are used by the int, long and decimal overloads; any other
        /// operator text gives false.
        /// </summary>
        static bool EvaluateQuery(int value1, int value2, string op)
        {
            switch (op)
            {
                case "==":
                    return value1 == value2;
                case "!=":
                    return value1 != value2;
                case ">":
                    return value1 > value2;
                case "<":
                    return value1 < value2;
                case "<=":
                    return value1 <= value2;
                case ">=":
                    return value1 >= value2;
            }
            return false;
        }
        static bool EvaluateQuery(long value1, long value2, string op)
        {
            switch (op)
            {
                case "==":
                    return value1 == value2;
                case "!=":
                    return value1 != value2;
                case ">":
                    return value1 > value2;
                case "<":
                    return value1 < value2;
                case "<=":
                    return value1 <= value2;
                case ">=":
                    return value1 >= value2;
            }
            return false;
        }
        static bool EvaluateQuery(decimal value1, decimal value2, string op)
        {
            switch (op)
            {
                case "==":
                    return value1 == value2;
                case "!=":
                    return value1 != value2;
                case ">":
                    return value1 > value2;
                case "<":
                    return value1 < value2;
                case "<=":
                    return value1 <= value2;
                case ">=":
                    return value1 >= value2;
            }
            return false;
        }
    }
}
