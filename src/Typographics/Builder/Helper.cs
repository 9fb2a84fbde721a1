/*
 * Formats level numbers and dates for display, and regroups a flat sequence of member nodes into
 * branches. A branch starts at each node whose member has a non-empty BranchTitle and takes every
 * following untitled node until the next titled one. Untitled nodes that come before the first
 * title form a leading branch with a null title. The filtered overloads copy only the nodes the
 * filter accepts, through CreateLinkDeep, but still record every original node, so callers can lay
 * out one subset and derive another from the originals.
 */
using System;
using System.Collections.Generic;

using LorneTro.Models;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Utils;
using LorneTro.Utils;

namespace LorneTro.Typographics.Builder
{
	internal static class Helper
	{
		/// <summary>
		/// LongHan and ShortHan go through NumberConverter; any other format, including values
		/// outside the listed cases, falls back to the plain decimal string.
		/// </summary>
		public static string FormatLevel(int value, LevelFormat format)
		{
			switch (format)
			{
				case LevelFormat.LongHan:
					return NumberConverter.ToLongHan(value);
				case LevelFormat.ShortHan:
					return NumberConverter.ToShortHan(value);
				default:
					return value.ToString();
			}
		}

		/// <summary>
		/// Returns null when no format is given, when value is null, or when value is exactly
		/// "::::". Custom returns the input unchanged, and any unlisted format returns null. For
		/// Solar and Lunar the string is parsed into a fresh date object, and numberToChinese picks
		/// GetChineseValue over GetFormattedValue.
		/// </summary>
		public static string FormatDate(DateFormat? format, string value, bool numberToChinese = false)
		{
			if (!format.HasValue || value == null || "::::".Equals(value))
			{
				return null;
			}
            SolarDate solarDate;
            LunarDate lunarDate;
            switch (format.Value)
            {
                case DateFormat.Solar:
                     solarDate = new SolarDate();
                    solarDate.SetValue(value);
				    if (numberToChinese)
				    {
                        return solarDate.GetChineseValue();
				    }
                    return solarDate.GetFormattedValue();                    
                case DateFormat.Lunar:
                    lunarDate = new LunarDate();
                    lunarDate.SetValue(value);
                    if (numberToChinese)
                    {
                        return lunarDate.GetChineseValue();
                    }
                    return lunarDate.GetFormattedValue();
				case DateFormat.Custom:
					return value;
				default:
					return null;
			}
		}

		/// <summary>
		/// Keeps input order and tests the filter on each top-level member. Accepted nodes are
		/// replaced by CreateLinkDeep(filter) copies, so the output list holds copies rather than
		/// the input nodes. A null filter throws before enumeration starts; an empty input gives an
		/// empty list.
		/// </summary>
		public static IList<Node> FilterAndCopy(this IEnumerable<Node> nodes, IMemberFilter filter)
		{
			if (filter == null)
			{
				throw new ArgumentNullException("filter");
			}
            List<Node> list = new List<Node>();
	        Member member = null;
			foreach (Node current in nodes)
			{
				member = current.Member;
				if (filter.Execute(member))
				{
					Node value = current.CreateLinkDeep(filter);
					list.Add(value);
				}
			}
			return list;
		}

        /// <summary>
        /// Nodes reach list2 only while no titled branch exists, so the flush inside the titled
        /// case happens at most once, before the first title, and the final flush runs only when no
        /// member had a title. Example: members A, B (title X), C, D (title Y) give the branches
        /// null{A}, X{B, C}, Y{D}. In each branch, Nodes holds filtered deep copies and
        /// OriginalNodes holds every original node, including rejected ones, so a branch can have
        /// an empty Nodes list.
        /// </summary>
        public static IList<Branch> ToBranches(this IEnumerable<Node> nodes, IMemberFilter filter)
        {
            if (filter == null)
            {
                throw new ArgumentNullException("filter");
            }
            List<Branch> list = new List<Branch>();
            List<Node> list2 = new List<Node>(); ;
            Branch defaultBranch = null;
            Member member = null;
            Node node2 = null;
            foreach (Node current in nodes)
            {
                member = current.Member;
                if (!string.IsNullOrEmpty(member.BranchTitle))
                {
                    if (list2.Count > 0)
                    {
                        // append bare branch
                        Branch branch = new Branch(null);
                        foreach (Node node in list2)
                        {
                            if (filter.Execute(node.Member))
                            {
                                node2 = node.CreateLinkDeep(filter);
                                branch.Nodes.Add(node2);								
                            }
                            branch.OriginalNodes.Add(node);
                        }
                        list.Add(branch);
                        list2.Clear();
                    }

                    Branch branch2 = new Branch(member.BranchTitle);
                    branch2.OriginalNodes.Add(current);
                    if (filter.Execute(member))
                    {
                        node2 = current.CreateLinkDeep(filter);
                        branch2.Nodes.Add(node2);                        
                    }
                    list.Add(branch2);
                    // Later untitled nodes attach to this branch until another titled member
                    // replaces it.
                    defaultBranch = branch2;
                }
                else
                {
                    if (defaultBranch != null)
                    {
                        if (filter.Execute(member))
                        {
                            node2 = current.CreateLinkDeep(filter);
                            defaultBranch.Nodes.Add(node2);   
                        }
                        defaultBranch.OriginalNodes.Add(current);
                    }
                    else
                    {
                        list2.Add(current);
                    }
                }
            }

            if (list2.Count > 0)
            {
                // append bare branch
                Branch branch = new Branch(null);
                foreach (Node node in list2)
                {
                    if (filter.Execute(node.Member))
                    {
                        node2 = node.CreateLinkDeep(filter);
                        branch.Nodes.Add(node2);
                         
                    }
                    branch.OriginalNodes.Add(node);
                }
                list.Add(branch);
                list2.Clear();
            }
            return list;
        }

		/// <summary>
		/// Uses the same grouping as the filtered overload, but the original nodes go into Nodes
		/// unchanged and OriginalNodes stays empty.
		/// </summary>
		public static IList<Branch> ToBranches(this IEnumerable<Node> nodes)
		{
			List<Branch> list = new List<Branch>();
			List<Node> list2 = new List<Node>();
			Branch branch = null;
			foreach (Node current in nodes)
			{
				if (!string.IsNullOrEmpty(current.Member.BranchTitle))
				{
					if (list2.Count > 0)
					{
						Branch branch2 = new Branch(null);
						branch2.Nodes.AddRange(list2);
						list.Add(branch2);
						list2.Clear();
					}
					Branch branch3 = new Branch(current.Member.BranchTitle);
					branch3.Nodes.Add(current);
					list.Add(branch3);
					branch = branch3;
				}
				else
				{
					if (branch != null)
					{
						branch.Nodes.Add(current);
					}
					else
					{
						list2.Add(current);
					}
				}
			}
			if (list2.Count > 0)
			{
				Branch branch2 = new Branch(null);
				branch2.Nodes.AddRange(list2);
				list.Add(branch2);
				list2.Clear();
			}
            return list;
		}
	}

    /// <summary>
    /// Holds one run of nodes under an optional title; Title is null for the leading untitled run.
    /// Nodes is the list that gets laid out, and OriginalNodes is what the filtered grouping saw
    /// before filtering.
    /// </summary>
    internal class Branch
    {
        private readonly List<Node> nodes;

        public Branch(string title)
        {
            nodes = new List<Node>();
            OriginalNodes = new List<Node>();
            Title = title;
        }

        public virtual string Title { get; }

        public virtual List<Node> Nodes { get { return nodes; } }

        public virtual List<Node> OriginalNodes { get; }
    }
}
