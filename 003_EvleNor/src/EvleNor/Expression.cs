using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using EvleNor.Helpers;

namespace EvleNor
{
    /// <summary>
    /// This class is a logical expression parser to determine if a given query
    /// is considered true or false. Universal representation of any logical, nested,
    /// predicate or non-predicate singular or nested logical expression can be encapsulated
    /// using a binary tree with 1 operator per node, with the atoms of the logical operations
    /// embedded as nodes. So, for example, the expression:
    /// 
    /// (conditionX &amp; conditionY) | (conditionZ | conditionQ)
    /// 
    /// is encapsulated as:
    /// 
    ///                    |
    ///                  /   \
    ///                &       |
    ///              /   \   /   \
    ///          condX condY condZ condQ
    ///  
    /// </summary>
    public class Expression : ScriptableObject, ICloneable
    {
        /// <summary>
        /// The left hand side of the expression
        /// </summary>
        public Expression left;
        
        /// <summary>
        /// The right hand side of the expression
        /// </summary>
        public Expression right;
        
        /// <summary>
        /// The type of expression. For inner nodes this is either "&amp;" or "|".
        /// For leaf nodes it is empty, "!" or a comparison operator, and the atom
        /// should be checked for satisfaction.
        /// </summary>
        public string op;
        /// <summary>
        /// Right-hand number of a comparison atom; stays 0 when the number cannot be parsed.
        /// </summary>
        public float numericValue = 0;

        public string original = "";

        /// <summary>
        /// Full source string of the root expression, copied into every child so parse errors can
        /// show the whole dependency.
        /// </summary>
        protected string original_root_expression = "";

        /// <summary>
        /// In the "luke was here" case, atom = "luke", heretofore referred to as
        /// the atomic condition.
        /// </summary>
        public string atom = "";

        /// <summary>
        /// Is this expression satisfied?
        /// </summary>
        public bool satisfied = false;

        /// <summary>
        /// Defines a leaf node as an atom, ie: one condition.
        /// </summary>
        /// <param name="atom"></param>
        /// <param name="op"></param>
        protected void SetExpression(string atom, string op)
        {
            this.atom = atom;
            this.op = op;
        }

        /// <summary>
        /// Defines a node for the expression as an AND/OR, with a left and right hand
        /// child node that is another atom or expression.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="op"></param>
        /// <param name="right"></param>
        protected void SetExpression(Expression left, string op, Expression right)
        {
            this.left = left;
            this.op = op;
            this.right = right;

        }

        /// <summary>
        /// The scenario's dependency list is how events reach this tree, so an expression that
        /// skips this never updates.
        /// </summary>
        protected void RegisterDependency()
        {
            // We have to call this to make sure this dependency is woven into the event system
            Globals.scenario.allDependencies.Add(this);

        }

        /// <summary>
        /// Forces the expression to re-parse its current string into an expression tree
        /// </summary>
        /// <param name="expr"></param>
        public void CreateExpression(string expr)
        {
            original_root_expression = (string)expr.Clone();
            this.SetExpression(expr);
            RegisterDependency();
     
        }

        /// <summary>
        /// Parses expr into this node. The split point is the first &amp; or | at the lowest paren
        /// depth. Ties go to the leftmost, since the test is strictly less, so "a&amp;b|c" becomes
        /// a &amp; (b|c). Example: "(a&amp;b)|c" is wrapped to "((a&amp;b)|c)". The | at depth 1
        /// beats the &amp; at depth 2, giving left "((a&amp;b)" and right "c)". Leftover parens are
        /// stripped when a side becomes an atom.
        /// </summary>
        protected void SetExpression(string expr)
        {
            original = expr.Clone() as string;

            //if expression is empty, leave it empty and auto-satisfy it
            if (expr == "")
            {
                satisfied = true;

                // Normalize expr so that we don't trigger any other errors with empty
                // expressions
                expr = "-1";


            }

            // 1. If no parentheses wrapping entire expression, add them.
            if (expr[0] != '(' || expr[expr.Length - 1] != ')')
                expr = "(" + expr + ")";

            //// 2. Find the lowest nested operator, parse atomic and logical values
            int parenth = 0;
            int nest = 0;
            int lowestNest = int.MaxValue;
            int bestOp = -1;
            for (int i = 0; i < expr.Length; i++)
            {
                if (expr[i] == '(')
                {
                    parenth++;
                }
                if (expr[i] == ')')
                {
                    parenth--;
                }
                if (expr[i] == '&' || expr[i] == '|')
                {
                    nest = (parenth);
                    if (nest < lowestNest)
                    {
                        lowestNest = nest;
                        bestOp = i;
                    }

                }
            }

            //if there IS an operator, parse logical value and recurse
            if (lowestNest < int.MaxValue)
            {

                op = expr[bestOp].ToString();

                // Prepare the two children to become new expressions created from the left
                // and right side of the logical operator
                left = ScriptableObject.CreateInstance<Expression>();
                left.original_root_expression = original_root_expression;
                right = ScriptableObject.CreateInstance<Expression>();
                right.original_root_expression = original_root_expression;
                string leftstr = expr.Substring(0, bestOp);
                string rightstr = expr.Substring(bestOp + 1, expr.Length - (bestOp + 1));
                // A side of one character or less holds at most a paren. This is logged, but
                // parsing still continues.
                if (leftstr.Length <= 1 || rightstr.Length <= 1)
                {
                    if (Scenario.editMode)
                    {
                        Menu.DisplayErrorMessage("Invalid dependency detected. One side of an operator is empty. Please fix.\n" + original_root_expression);
                    }
                    Debug.LogError("Expression: Invalid dependency detected. One side of an operator is empty.\n" + original_root_expression);
                }
                left.SetExpression(leftstr);
                right.SetExpression(rightstr);
                // The CheckChildrenSatisifed method will return true or false, performing the
                // logical operation specified on the two child (left and right-hand side) expressions. 
                this.satisfied = CheckChildrenSatisfied(left.isSatisfied(), right.isSatisfied());
            }
            // ... else, set this expression as an atomic value
            else
            {
                expr = expr.Replace("(", "");
                expr = expr.Replace(")", "");

                // Negated atoms start satisfied and turn false once their event fires. The ! is
                // tested first, so "!x=3" is a negation of the atom "x=3".
                if (expr.Length > 0 && expr[0].Equals('!'))
                {
                    op = "!";
                    atom = expr.Substring(1, expr.Length - 1);
                    satisfied = true;
                }
                else if (expr.Length > 0 && (expr.Contains("<") || expr.Contains(">") || expr.Contains("=")))
                {
                    // Two-character operators are tested before their one-character prefixes so
                    // "<=" is not read as "<".
                    if (expr.Contains("<="))
                    {
                        op = "<=";
                    }
                    else if (expr.Contains(">="))
                    {
                        op = ">=";
                    }
                    else if (expr.Contains("<"))
                    {
                        op = "<";
                    }
                    else if (expr.Contains(">"))
                    {
                        op = ">";
                    }
                    else if (expr.Contains("!="))
                    {
                        op = "!=";
                    }
                    else if (expr.Contains("="))
                    {
                        op = "=";
                    }

                    int index = expr.IndexOf(op);
                    atom = expr.Substring(0, index);
                    // The value is taken after the operator's first character with any "="
                    // removed. For "x>=3" that is "=3", which becomes 3. For "x!=3" the atom is
                    // "x".
                    float.TryParse(expr.Substring(index + 1).Replace("=", ""), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out numericValue);
                }
                else
                {
                    atom = expr.Substring(0, expr.Length);

                }
                // The "-1" placeholder and an empty atom never wait for an event.
                if (atom.Equals("-1") || atom.Equals(""))
                {
                    this.satisfied = true;
                }
                
            }
            // Replays every event already fired this session, so a tree built mid-session reflects
            // the past.
            foreach (KeyValuePair<string, float> ev in Scenario.usedEvents)
            {
                this.EventFired(ev.Key, ev.Value);
            }

        }

        /// <summary>
        /// Returns a boolean representing if this expression has been satisifed.
        /// isSatisfied() and eventFired() were created as accessor methods separately
        /// because eventFired() will call ALL children's event fired method, etc.,
        /// where as isSatisfied() only returns the state stored in this node.
        /// </summary>
        /// <returns></returns>
        public bool isSatisfied()
        {
            return this.satisfied;
        }

        /// <summary>
        /// Notifies this expression that an event has occured and re-evaluates
        /// the expression tree below this node.
        /// </summary>
        /// <param name="id"></param>
        public bool EventFired(string id, float value = 0)
        {
            
            // Atom names match event ids case-insensitively. An atom whose name differs keeps its
            // current state and reports it.
            if (!this.atom.Equals(""))
            {
                if (this.atom.ToLower().Equals(id.ToLower()))
                {
                    // A bare atom becomes true on its event; a negated one becomes false.
                    // Comparison atoms are re-evaluated against the event value on every matching
                    // event.
                    if (this.op != null && this.op.Equals("!"))
                    {
                        this.satisfied = false;
                    }
                    else if (this.op == null || this.op.Equals(""))
                    {
                        this.satisfied = true;
                    }
                    else
                    {
                        switch (this.op)
                        {
                            case "!=":
                                if (value != this.numericValue)
                                {
                                    this.satisfied = true;
                                }
                                else
                                {
                                    this.satisfied = false;
                                }
                                break;
                            case "=":
                                if (value == this.numericValue)
                                {
                                    this.satisfied = true;
                                }
                                else
                                {
                                    this.satisfied = false;
                                }
                                break;
                            case ">=":
                                if (value >= this.numericValue)
                                {
                                    this.satisfied = true;
                                }
                                else
                                {
                                    this.satisfied = false;
                                }
                                break;
                            case "<=":
                                if (value <= this.numericValue)
                                {
                                    this.satisfied = true;
                                }
                                else
                                {
                                    this.satisfied = false;
                                }
                                break;
                            case ">":
                                if (value > this.numericValue)
                                {
                                    this.satisfied = true;
                                }
                                else
                                {
                                    this.satisfied = false;
                                }
                                break;
                            case "<":
                                if (value < this.numericValue)
                                {
                                    this.satisfied = true;
                                }
                                else
                                {
                                    this.satisfied = false;
                                }
                                break;
                            default:
                                this.satisfied = false;
                                break;
                        }
                        
                    }
                }
                return this.satisfied;
            }

            else if (this.left == null || this.right == null)
            {
                Debug.LogError("Expression: Invalid dependency was found: " + this.original_root_expression);
                return true;
            }

            bool leftsat = false;
            bool rightsat = false;

            // Evaluate every operation below me
            leftsat = this.left.EventFired(id, value);
            rightsat = this.right.EventFired(id, value);

            // Perform the logical operation on the two sides of this expression
            return this.CheckChildrenSatisfied(leftsat, rightsat);
        }

        /// <summary>
        /// Depending on the left and right expression, returns true if the current node's
        /// conditions are satisified, performing a logical operation
        /// based on <code>this.op</code>.
        /// </summary>
        /// <param name="leftSat"></param>
        /// <param name="rightSat"></param>
        /// <returns></returns>
        protected bool CheckChildrenSatisfied(bool leftSat, bool rightSat)
        {
            //if not an atom, perform the logical operation.
            if (this.atom.Equals(""))
            {
                if (this.op.Equals("|"))
                {
                    if (leftSat | rightSat)
                    {
                        this.satisfied = true;
                    }
                    else
                    {
                        this.satisfied = false;
                    }

                    return this.satisfied;

                }
                else if (this.op.Equals("&"))
                {
                    if (leftSat & rightSat)
                    {
                        this.satisfied = true;
                    }
                    else
                    {
                        this.satisfied = false;
                    }
                    return this.satisfied;

                }
                else
                {
                    Debug.Log("Expression::Expression with no operator - this shouldn't be able to happen!");
                }
            }
            
            Debug.Log("Expression::CheckChildrenSatisfied:: Failed to parse expression tree! This code should never execute! Your logical expression is probably badly formed.");
            return false;
        }

        public override string ToString()
        {
            // Nodes built from a string print that string with their state; only bare nodes print
            // the tree.
            if (this.original != "")
                return this.original + " == " + this.satisfied.ToString();

            string str = "" + this.atom + " ";
            if (this.left != null)
            {
                str = str + "(" + this.left.ToString();
            }
            if (this.op != null)
            {
                str = str + " " + this.op + " ";
            }

            if (this.right != null)
            {
                str = str +  right.ToString() + ")";
            }

            str = str + " " + this.numericValue.ToString();
            return str;
        }

        /// <summary>
        /// Implemented by IClonable, creates a copy of this Expression for dynamically generating
        /// different expressions for the user to fill in.
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The clone re-parses the original string rather than copying nodes. It then registers
            // itself and replays past events, so its state matches the session.
            Expression clone = ScriptableObject.CreateInstance<Expression>();
            clone.original = original.Clone() as string;
            clone.SetExpression(clone.original);
            clone.RegisterDependency();
            clone.ReplayAllUsedEvents();
            return clone;
        }

        /// <summary>
        /// Exports an expression as an XML node in the format prescribed by Response.cs and
        /// DialogOption.cs
        /// </summary>
        /// <param name="xmlOut"></param>
        /// <returns></returns>
        public XmlNode ToXml(XmlHelper xmlOut)
        {
            // Only the source string is saved; state is rebuilt when it is loaded.
            XmlNode dependencies = xmlOut.CreateSimpleNode("dependencies", this.original);
            return dependencies;
        }

        /// <summary>
        /// Spawned, empty Expression objects need to have the events that were already
        /// used this session replayed into them. Calling this method evaluates this
        /// expression against every event that has fired in the past.
        /// </summary>
        protected void ReplayAllUsedEvents()
        {
            foreach (KeyValuePair<string, float> ev in Scenario.usedEvents)
            {
                this.EventFired(ev.Key, ev.Value);
            }
        }
    }
}
