/*
 * Holds one mail group: its id, description, selection codes, subject and recipient address list.
 */
using System;
using System.Collections.Generic;

namespace InterfazCOT
{
    public class GrupoMails
    {
        public string GrupoId { get; set; }
        public string Descripcion { get; set; }
        public string CriterioSeleccion { get; set; }
        public string Subject { get; set; }
        public List<String> Mails { get; set; }

    }

}
