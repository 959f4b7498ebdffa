/*
 * Keeps a unit's upgrade levels and skin bonus levels in two arrays indexed by Spec, and turns
 * them into stat multipliers, upgrade prices and a one-character-per-slot string. ApplySpecString
 * reads levels from such a string and chooses a skin item id, then ParseBonus fills the skin array
 * from that skin's spec string. ToString writes the levels back in the same form.
 */
using UnityEngine;
using System;

public class UnitSpec
{
	public enum Spec {AP,HP,GunPowerHeight,GunPowerWidth,GunCoolTime,EnginePower,Skill1CoolTime,Skill2CoolTime,Skill3CoolTime,Skill4CoolTime,Skill5CoolTime,Skill6CoolTime,Skill1Power,Skill2Power,Skill3Power,Skill4Power,Skill5Power,Skill6Power,ExpAccel,Reserved1,Reserved2,Reserved3,Reserved4,Reserved5,Reserved6,DecoBulletType,idSkin};
	private int[]	modifier , skin ;
	private int[] baseValue = {300,60,200,100,500,400,200,200,200,200,200,200,400,400,400,400,400,400,0,0,0,0,0,0,0,0,0};
	
	public UnitSpec()
	{
		Reset();
	}
	
	public UnitSpec( UnitSpec origin )
	{
		Reset();
		// Reset runs first so both arrays exist before the source values are copied into them.
		Array.Copy(origin.modifier,modifier, modifier.Length);		
		Array.Copy(origin.skin,skin, skin.Length);		
	}
	
													
	public int UpgradedCount
	{
		get
		{
			var total = 0;
			for( var i = (int)Spec.AP ; i <= (int)Spec.Skill6Power ; ++i)
				total += modifier[i];
			return total;
		}
	}
	
	public int UsedSkillPoint( bool bPassive )
	{
		var total = 0;
		// The passive range is AP through EnginePower. The active range is Skill1CoolTime through
		// Skill6Power.
		var start = (int)(bPassive ? Spec.AP  : Spec.Skill1CoolTime);
		var end =  (int)(bPassive ? Spec.EnginePower  : Spec.Skill6Power);
		for( var i = start ; i <= end ; ++i)
			total += modifier[i];
		return total;
	}					
	
	private void Reset()
	{
		modifier = new int[System.Enum.GetValues(typeof(Spec)).Length];
		skin 		 = new int[System.Enum.GetValues(typeof(Spec)).Length];
		for( var i = 0 ; i < modifier.Length ; ++i)
		{
			modifier[i] = 0;
			skin[i]     = 0;
		}	
	}
	
	public float Get( Spec s)
	{
		// Each level adds 10%, so level 3 gives 1.3.
		return modifier[(int)s] * 0.1f + 1f;
	}

	public float GetSkinBonus( Spec s)
	{
		return skin[(int)s] * 0.1f;
	}

	public float GetTotal(Spec s)
	{
		return Get(s)+GetSkinBonus(s);
	}
	
	private void Set( Spec s , int v)
	{
		modifier[(int)s] = v;
	}
	
	public int GetSkinItemID()
	{
		return modifier[(int)Spec.idSkin];
	}
	
	public string GetSkinMaterial()
	{
		return "imgSkins/" + csItemHelper.GetSkinName( GetSkinItemID());
	}
	
	public void SetSkinType( int id , string strSpec = null )
	{
		modifier[(int)Spec.idSkin] = id;
	}
	
	public int GetOrgLevel( Spec s)
	{
		return modifier[(int)s];
	}
	
	public int GetSkinBonusLevel( Spec s )
	{
		return skin[(int)s];
	}
	
	public void Update( Spec s , int d)
	{
		modifier[(int)s] += d;
	}
	
	public int GetNextUpgradePrice( Spec type)
	{
		// Because + binds tighter than <<, this is baseValue × (2^(m+1) − 2^m) = baseValue × 2^m.
		// For example, AP at level 2 costs 300 × 4 = 1200.
		return baseValue[(int)type] * ( (1<<modifier[(int)type]+1)- (1<<modifier[(int)type]));
	}
	
	public int GetTotalPrice()
	{
		int total = 0;
		for( var i = 0 ; i < modifier.Length ; ++i)
		{
			// The mask keeps the shift within 0–31. The idSkin slot has a base value of 0, so the
			// large skin id adds nothing to the total.
			total += baseValue[i] * (1 << (modifier[i] & 0x1F ));						
		}
		return total;
	}
		
	public void ParseBonus( int[] ptr , string strSpec )
	{
		for( var i = 0 ; i < ptr.Length ; ++i )
			ptr[i] = 0;
		
		if( strSpec == null || strSpec.Length == 0 )
			return;
		
		// Characters are read in pairs. The letter picks the slot (A is 0, clamped to the array),
		// and 'c' minus the second character gives the level, clamped to ±5. For example, "Ba"
		// sets HP to 2.
		for( var i = 0 ; i < strSpec.Length ; i += 2)
		{
			var c = Mathf.Clamp( strSpec[i] - 'A' , 0 , ptr.Length - 1);
			var n = Mathf.Clamp( 'c' - strSpec[i+1] , -5 , 5);
			ptr[c] = n;
		}
	}
	
	public void ApplySpecString( csUnitBase.Type type , string strSpec , 
		                         Spec fromSpec = Spec.AP , Spec toSpec = Spec.idSkin)
	{
		for( Spec s = fromSpec ; s <= toSpec ; ++s)
			Set( s , 0 );
		
		if( strSpec == null ||  strSpec == string.Empty )
			return ;
						
		int i = 0;
		
		for( Spec s = fromSpec ; s <= toSpec ; ++s)
		{
			if( i < strSpec.Length)
			{
				// Each character is a digit offset from '0'. For idSkin, digit d becomes 7200 +
				// type + 5d.
				int bonus = strSpec[i++] - '0';		
				
				if( s == Spec.idSkin )
					bonus = 7200 + (int)type + bonus * 5;
				
				modifier[(int)s] = bonus;
			}
		}

		// With no skin digit, the unit's default skin id, 7200 + type, is used.
		if( modifier[(int)Spec.idSkin] == 0 )
			modifier[(int)Spec.idSkin] = 7200 + (int)type ;

		ParseBonus(skin, csItemHelper.GetSkinSpec(modifier[ (int)Spec.idSkin]));		
	}
		
	public override string ToString ()
	{
		string str = string.Empty;
		for( var i = 0 ; i < modifier.Length ; ++i)
		{
			int val = modifier[i];
			if( i == (int)Spec.idSkin && val > 0)
				val = (val - 7200) / 5;
			str += (char)('0' + val);
		}
		return str;
	}
	
	public static string NameTag( csUnitBase unit )
	{
		// The mark is the larger skill index of the two aux types minus one. Indices of 1 or below
		// give no tag, and an index of 3 gives "-MK Ⅱ".
		int n = Mathf.Max(	
					csCommandCenter.GetSkillIndex((int)(unit.unitTag), unit.typeAux[0]),
                    csCommandCenter.GetSkillIndex((int)(unit.unitTag), unit.typeAux[1])
                    ) - 1;
		if( n <= 0 )
			return string.Empty;
			
		string[] a = {null,"Ⅰ","Ⅱ","Ⅲ","Ⅳ","Ⅴ","Ⅵ","Ⅶ","Ⅷ","Ⅸ","Ⅹ"};			
		
		return n == 0 ? string.Empty :  "-MK " + a[n]; 
	}
}
