using System;
using EVENTS;
using UnityEngine;

namespace IXNOTOR
{
	// Class CData generic , pour les datas
	public class CData {
		
		/// <summary>
		/// Plain data base class; Init copies matching public members from another object by name.
		/// </summary>
		public CData() {
			
		}
		
		/// <summary>
		/// Inits the specified classdata and heritage data and must be same variable name with the suffix "Heritage Class"
		/// </summary>
		/// <param name="classdata">Classdata.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		/// <typeparam name="TP">The 2nd type parameter.</typeparam>
		public T Init<TP,T>(TP classdata) {
			
	
			
			System.Type typeToInit  = classdata.GetType();
			
			
			System.Type currentType  = this.GetType();
			
			// loop fields
			
			foreach (System.Reflection.FieldInfo sourceField in typeToInit.GetFields()) {
				
				System.Reflection.FieldInfo targetField = currentType.GetField(sourceField.Name);
				
				if (targetField == null)
					continue;
				
				// Set Value
				targetField.SetValue(this,sourceField.GetValue(classdata));
			}
			
			
			
			// loop property
			
			foreach (System.Reflection.PropertyInfo sourceProperty in typeToInit.GetProperties()) {
				
				System.Reflection.PropertyInfo targetProperty = currentType.GetProperty(sourceProperty.Name);

				if (targetProperty == null)
					continue;

				// Set Value
				targetProperty.SetValue(this,sourceProperty.GetValue(classdata,null),null);
			}

			return (T) Convert.ChangeType(this,typeof(T));
		}

		/// <summary>
		/// The two-type Init with T the object's own type, for callers that do not use the result.
		/// </summary>
		public void Init<TP>(TP classdata) {
			new Func<TP,CData>(Init<TP,CData>).Method.GetGenericMethodDefinition().MakeGenericMethod(typeof(TP), GetType()).Invoke(this, new object[] { classdata });
		}
	
		
		/// <summary>
		/// Binds the data for dfPanel (must have bind object with "Bind_" + Fieldname 
		/// </summary>
		/// <param name="classdata">Classdata.</param>
		/// <typeparam name="TP">The 1st type parameter.</typeparam>
		public static void BindData<TP>(TP classdata,ref dfPanel panel) {
			BindData<TP>(classdata,ref panel,"Bind_");
		}
		
		/// <summary>
		/// Fills each label named prefix + member name. Null fields become empty text, but a null
		/// property throws at ToString.
		/// </summary>
		public static void BindData<TP>(TP classdata,ref dfPanel panel, string prefix) {

			
			dfLabel dfl;

			System.Type type = classdata.GetType();
			
			// Set Member field
			foreach (System.Reflection.FieldInfo field in type.GetFields()) {
				 
				dfl = panel.Find<dfLabel>(prefix+field.Name);
				
				if (dfl!=null) {

					if(field.GetValue(classdata)== null)
						dfl.Text = string.Empty;
					else
						dfl.Text = field.GetValue(classdata).ToString();	
				}
			}
			
			// Set Member property
			foreach (System.Reflection.PropertyInfo info  in type.GetProperties()) {
				
				dfl = panel.Find<dfLabel>(prefix+info.Name);
				if (dfl!=null)
					dfl.Text = info.GetValue(classdata,null).ToString();
				
			}
		}
		
		
		/// <summary>
		/// Binds the data for edit for dfPanel (must have bind object with "BindEdit_" + Fieldname 
		/// </summary>
		/// <param name="classdata">Classdata.</param>
		/// <typeparam name="TP">The 1st type parameter.</typeparam>
		public static void BindEditData<TP>(TP classdata,ref dfPanel panel) {
			BindEditData<TP>(classdata,ref panel,"BindEdit_");
		}
		
		/// <summary>
		/// Fills text boxes named prefix + member name. A null field gives empty text; a null
		/// property throws.
		/// </summary>
		public static void BindEditData<TP>(TP classdata,ref dfPanel panel, string prefix) {
			
			
			dfTextbox dfl;
			
			System.Type type = classdata.GetType();
			
			// Set Member field
			foreach (System.Reflection.FieldInfo field in type.GetFields()) {
				
				dfl = panel.Find<dfTextbox>(prefix+field.Name);
				if (dfl!=null)
					dfl.Text = field.GetValue(classdata) == null ? string.Empty : field.GetValue(classdata).ToString();
			}
			
			// Set Member property
			foreach (System.Reflection.PropertyInfo info  in type.GetProperties()) {
				dfl = panel.Find<dfTextbox>(prefix+info.Name);
				if (dfl!=null)
					dfl.Text = info.GetValue(classdata,null).ToString();
				
			}
		}
		
		
		/// <summary>
		/// Null or DBNull stores null, which throws for value-type fields. Enums are converted from
		/// their underlying value; any other value goes through Convert.ChangeType, which throws
		/// when the value can't be converted.
		/// </summary>
		public static void SetFieldValue(System.Reflection.FieldInfo field, object targetObj, object value)
		{
			object currentVal;
			if (value == null || value == DBNull.Value) currentVal = null;
			else
			{
				var currentType = field.FieldType;
				if (currentType.IsEnum) currentVal = Enum.ToObject(currentType, value);
				else currentVal = Convert.ChangeType(value, currentType);
			}
			field.SetValue(targetObj, currentVal);
		}
		
		public static void BindEditData<TP>(ref dfPanel panel,TP classdata) {
			BindEditData<TP>( ref panel, classdata,"BindEdit_");
		}
		
		/// <summary>
		/// Reverse direction: reads the text boxes back into classdata. Fields are converted by
		/// type, but properties get the raw string, so only string properties accept it.
		/// </summary>
		public static void BindEditData<TP>(ref dfPanel panel,TP classdata, string prefix) {
			
			
			dfTextbox dfl;
			
			System.Type type = classdata.GetType();
			
			// Set Member field
			foreach (System.Reflection.FieldInfo field in type.GetFields()) {
				
				dfl = panel.Find<dfTextbox>(prefix+field.Name);
				if (dfl!=null)
					SetFieldValue(field,classdata,dfl.Text);
			}
			
			// Set Member property
			foreach (System.Reflection.PropertyInfo info  in type.GetProperties()) {
				dfl = panel.Find<dfTextbox>(prefix+info.Name);
				
				if (dfl!=null)
					info.SetValue(classdata,dfl.Text,null);
			}
		}
	}
}
