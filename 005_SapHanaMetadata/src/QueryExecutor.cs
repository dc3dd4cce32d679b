using System;
using EvdeFen.Sql;
namespace SapHana.Metadata
{
    internal   class   QueryExecutor   : CachedQueryBase
    {
        protected   internal   override   void   ConnectIfNeeded   (   )
        {
          if   (  !  this.U.  ik   (   )   )     {
            this.RU   (   )    ;
          }
        }

        protected   internal   override   void   PrepareQuery   (   )
        {
          base.PrepareQuery   (   )    ;

          // Uses the same r.m() test as the base, so nothing is rewritten when base preparation
          // was skipped.
          if   (  !  this.r.  m   (   )    )   
          {
            if  (  this.f.  GetSelect   (   )    !=   null	||   this.f.  GetInsert   (   )    !=   null	||   this.f.  GetUpdate   (   )    !=   null	||   this.f.  GetDelete   (   )    !=   null	 
              ||   this.f.  GetUpsert   (   )    !=   null	||   this.f.  GetGetDeleted   (   )    !=   null	 )     
            {
              // Data sources are rewritten first. Column metadata is then gathered only from the
              // first MetadataReader in the data-access chain, because the loop breaks right after
              // it. An exception while reading ends collection with whatever entries were already
              // added.
              new   DataSourceModifier  (  this.g  )  .  Modify   (  this.f  )    ;
              EvdeFen.Sql.IDataAccess   dataAccess    =   this.  Rb   (   )    ;
              IndexMap<string,ColumnList>   tableColumns   =   new   IndexMap<string,ColumnList>  (   )    ;
              for   (  ;   dataAccess   !=   null	;   dataAccess   =   dataAccess.  GetNext   (   )    )
              {
                if   (dataAccess is   MetadataReader   )   {
                  try   {
                    MetadataReader   reader    =   new   MetadataReader  (  this.g,   null	)    ;
                    EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlTable>   sourceTables   =   EvdeFen.Sql.SqlUtilities.  GetSourceTables   (   (  this.f.  GetStatement   (   )  )  )    ;
                    if   (  sourceTables   !=   null	)   {
                      foreach   (   EvdeFen.Sql.SqlTable   table    in   sourceTables    )   {
                        EvdeFen.Sql.ColumnInfo   [  ]    columns   =   reader.  GetColumns   (  table.  GetCatalog   (   )  ,   table.  GetSchema   (   )  ,   table.  GetName   (   )  , null)    ;
                        if   (  columns   !=   null	)   {
                          // Entries are keyed by bare table name, without catalog or schema.
                          tableColumns.  v   (  table.  GetName   (   )  ,   new   ColumnList  (  columns  )  )    ;
                        }
                      }
                    }
                  }   catch   (  Exception	)   {
                  }
                  break;
                }
              }
              new   ColumnMetadataModifier  (  this.g,   tableColumns  )  .  Modify   (  this.f  )    ;
            }
          }
        }

  /// <summary>
  /// The base registration's result is the one recorded through TT() and returned.
  /// </summary>
  protected   internal   override   EvdeFen.Sql.IResultSet   RegisterResultSet   (   EvdeFen.Sql.IResultSet   resultSet  )   {
    resultSet   =   base.RegisterResultSet   (   resultSet)   ;

    // We always save this information, because in the event of a macro
    // execution, we want this information.
    this.g.TT   (   )  .K(   this.j   ,   this.f   ,   resultSet  )   ;

    return   resultSet   ;
  }

  /// <summary>
  /// Example: when P exists, b is set and P's original text equals f's per StringUtil.SD, P runs
  /// again with limit t(). Otherwise a new SQLQuery carrying the DataMetadata setting from RR() is
  /// prepared through kM and kept in P for the next call.
  /// </summary>
  protected   internal   override   EvdeFen.Sql.IResultSet   ExecuteUncached   (   )   {
    int   limit   =   this.t   (  )    ;

    // If we've already stored a prepared statement, we can reuse
    // that statement for this execution.
    EvdeFen.Sql.IDataAccess   dataAccess   =   this.Rb   (   )    ;
    if   (  this.P   !=   null	&&   this.b   !=   null	&&   StringUtil.  SD   (  this.P.  GetQuery   (   )  .  GetQuery   (   )  .  GetOriginal   (   )  ,   this.f.  GetOriginal   (   )  )    )   {
      return   dataAccess.  ExecuteQuery   (  this.P,   this.izg,   limit   )    ;
    }

    EvdeFen.Sql.SQLQuery   query   =   new   EvdeFen.Sql.SQLQuery  (  this.f,   this.W   (   )  , null, null)    ;
    IndexMap<string,object>   settings   =   new   IndexMap<string,object>  (   )    ;
    settings.  v   (  "DataMetadata"  ,   this.RR   (   )   )    ;
    query.  SetSettings   (  settings   )    ;
    this.P   =   this.  kM   (  dataAccess,   query  )    ;

    return   dataAccess.  ExecuteQuery   (  this.P,   this.izg,   limit   )    ;
  }

  public  override   bool   OptimizeStatement   (   )   {
    bool   changed   =   false	;

    // if we are checking sem's,  CheckQuerySemantic throws ex if there is something wrong
    // if we are not checking sems,  we should continue in execution
    // and let the driver validate.
    if   (  this.f.  GetSelect   (   )    !=   null   )   {
      EvdeFen.Sql.SqlUtilities.  CheckQuerySemantic   (  this.f.  GetSelect   (   )  )    ;
    }

    // Captured so that a replacement of the statement object by the steps below can be detected at
    // the end.
    EvdeFen.Sql.SqlStatement   originalStatement   =   this.f.  GetStatement   (  )    ;

    // We need to let our parser know when statement scope changes.
    this.  ApplyStatement   (   this.f    )    ;

    // Expand out our asterisk column to all available columns.
    if   (  this   .   j   !=   null	&&   !   StringUtil   .   aYV   (   this   .   j   .   GetName   (   )   )    &&   !   this   .   j   .   IsFunctionValueTable   (   )    &&   this.g.  jx   (  EvdeFen.Sql.DbOptions.ExpandAsteriskColumn	,  false	)   &&   !  this.r.  m   (   )    )   
    {
      // Expansion needs a j that is not function-valued and whose name aYV rejects, the
      // ExpandAsteriskColumn option, and r.m() false. The result is adopted only if it differs
      // from f.
      EvdeFen.Sql.SqlParser   expanded   =   AsteriskExpander.  m   (  this.f,   this   )    ;
      if   (  !  expanded.Equals   (  this.f   )   )   {
        changed   =   true	;
        this.  W   (  expanded   )    ;
      }
    }

    if   (  CanEvaluateCriteria   (  )    )   {
      // This will never return null
      EvdeFen.Sql.SqlValue   criteriaValue   =   this.f.  GetSelect   (   )  .  GetCriteria   (   )  .  Evaluate   (   )    ;
      if   (  criteriaValue.  GetValueType   (   )    ==   EvdeFen.Sql.SqlValueType.BOOLEAN	)   {
        if   (  !  criteriaValue.  GetValueAsBool   (  true	)   )   {
          this.I   =   2;
        }   else   {
          this.f.  GetSelect   (   )  .  SetCriteria   (  null	)    ;
          this.  W   (  this.f   )    ;
          changed   =   true	;
        }
      }
    }

    if   (  this.f.  GetSelect   (   )    !=   null	&&   this.f.  GetSelect   (   )  .  GetLimit   (   )    ==   0	)   {
      // If LIMIT 0, flag the query so we don't get executed at all
      this.I   =   2;
    }

    // This is a reference comparison: any step that installed a different statement object
    // triggers RU() and reports a change.
    if   (  originalStatement   !=   this.f.  GetStatement   (   )    )   {
      changed   =   true	;
      this.  RU   (   )    ;
    }

    // Base optimization runs last and its result is or-ed into the return value.
    changed   |=   base.  OptimizeStatement   (   )    ;

    return   changed   ;
  }

  public  override   bool   IsQueryAllowed   (   )   {
    bool   supportsNoTable   =   this.g.  jx   (  EvdeFen.Sql.DbOptions.SupportNoTableQuery	,  false	)    ;
    // Example: with SupportNoTableQuery off and r.m() false, a SELECT with no table, or whose
    // table name IsNoTable accepts, is refused. Non-SELECT statements are always allowed.
    if   (  !  this.r.  m   (   )    &&   !  supportsNoTable   &&   this.f.  GetSelect   (   )    !=   null	)   {
      if   (  this.f.  GetSelect   (   )  .  GetTable   (    )    ==   null	||   EvdeFen.Sql.SqlUtilities.  IsNoTable   (   this.f.  GetSelect   (   )  .  GetTable   (   )  .  GetName   (   )  )    )   {
        return   false	;
      }
    }
    return   true	;
  }

  /// <summary>
  /// True only when AllowEvaluateCriteria is on (the default), a SELECT with criteria exists, its
  /// table does not resolve to a function-valued table, and the criteria are evaluatable.
  /// </summary>
  private   bool   CanEvaluateCriteria   (   )   {
    if   (  !  this.g.  jx   (  EvdeFen.Sql.DbOptions.AllowEvaluateCriteria	,  true	)    )   {
      return   false	;
    }
    EvdeFen.Sql.SqlQueryStatement   statement   =   this.f.  GetSelect   (   )    ;
    if   (  statement   ==   null	||   statement.  GetCriteria   (   )    ==   null	)   {
      return   false	;
    }
    if   (  statement.  GetTable   (    )    !=   null	&&   statement.  GetTable   (  )  .  Resolve   (    )    !=   null	&&   statement.  GetTable   (  )  .  Resolve   (  )  .  IsFunctionValueTable   (   )    )   {
      return   false	;
    }
    if   (  statement.  GetCriteria   (    )  .  IsEvaluatable   (    )    )   {
      return   true	;
    }
    return   false	;
  }

    }
}
