/*
 * Defines the token kinds that an expression is split into, each carrying its source text and
 * dispatching itself to an ITokenVisitor. Each subclass's Accept calls visitor.Visit(this) with
 * its own static type, so the compiler picks the matching Visit overload. A visitor can therefore
 * handle each kind without type checks. SpouseToken and the two children tokens also carry
 * relationship data alongside the text.
 */
using LorneTro.Models;

namespace LorneTro.Utils
{
    /// <summary>
    /// 表达式标记
    /// </summary>
    public abstract class Token
    {
        /// <summary>
        /// The text is set once in the constructor; Text is virtual, so a subclass may supply it
        /// differently.
        /// </summary>
        readonly string text;
        public abstract void Accept(ITokenVisitor visitor);
        public Token(string text)
        {
            this.text = text;
        }
        public virtual string Text => this.text;
    }

    // 谱名
    public class PuMingToken : Token
    {
        public PuMingToken(string text) : base(text)
        {
        }

        public override void Accept(ITokenVisitor visitor)
        {
            // Compiled against PuMingToken, this call selects the visitor's overload for that
            // type; the same holds for each Accept below.
            visitor.Visit(this);
        }
    }

    // 配偶
    public class SpouseToken : Token
    {
        /// <summary>
        /// Takes its text from the spouse's PuMing, so spouse must not be null here; the string
        /// constructor leaves Spouse null.
        /// </summary>
        public SpouseToken(Spouse spouse) : base(spouse.PuMing)
        {
            Spouse = spouse;
        }
        public SpouseToken(string text) : base(text)
        {
        }
        /// <summary>
        /// RelationshipName and Spouseship are assigned after construction; Spouseship stays 0
        /// until set.
        /// </summary>
        public string RelationshipName { get; set; }
        public int Spouseship { get; set; }
        public Spouse Spouse { get; }
        public override void Accept(ITokenVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    // 简介
    public class DescriptionToken : Token
    {
        public DescriptionToken(string text) : base(text)
        {
        }

        public override void Accept(ITokenVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    // 男子
    public class BoysToken : Token
    {
        public BoysToken(string text) : base(text)
        {
            // Relationship starts at 0 and can be reassigned; GirlsToken does the same.
            this.Relationship = 0;
        }
        public virtual int Relationship { get; set; }
        public override void Accept(ITokenVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    // 女子
    public class GirlsToken : Token
    {
        public GirlsToken(string text) : base(text)
        {
            this.Relationship = 0;
        }
        public virtual int Relationship { get; set; }
        public override void Accept(ITokenVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    // 出生日期
    public class BirthDateToken : Token
    {
        public BirthDateToken(string text) : base(text)
        {
        }
        public override void Accept(ITokenVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    // 逝世日期
    public class DeathDateToken : Token
    {
        public DeathDateToken(string text) : base(text)
        {
        }
        public override void Accept(ITokenVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    // 姓名
    public class NameToken : Token
    {
        public NameToken(string text) : base(text)
        {
        }
        public override void Accept(ITokenVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    // 传记
    public class HistoryToken : Token
    {
        public HistoryToken(string text) : base(text)
        {
        }
        public override void Accept(ITokenVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    // 注解
    public class AnnotationToken : Token
    {
        public AnnotationToken(string text) : base(text)
        {
        }
        public override void Accept(ITokenVisitor visitor)
        {
            visitor.Visit(this);
        }
    }

    // 附录
    public class AppendixToken : Token
    {
        public AppendixToken(string text) : base(text)
        {
        }

        public override void Accept(ITokenVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
